/*
 * Plain data holder for a license summary whose properties each read and write one backing field
 * with no checks, filled in by SPCryptoLicense.Info and returned to its callers.
 */
namespace Licensing
{
    internal class LicenseInfo
    {
        public LicenseInfo() {}
        private bool _isTrial;
        private bool _isOnDemand;
        private bool _isValid;
        private bool _isInfinity;
        private bool _noLicense;
        /// <summary>
        /// Nullable so a license without a day limit leaves MaxDays and DaysLeft unset; Info fills
        /// both only for valid trial or on-demand licenses.
        /// </summary>
        private int? _maxDays;
        private int? _daysLeft;
        /// <summary>
        /// Stays zero unless Info sets it, which happens for valid licenses that are not trial,
        /// on-demand ones included.
        /// </summary>
        private int _usersNum;
        private string _offlineCode;
        private string _hsContactId;
        private string _dateExpires;
        private bool _hasDateExpires;
        public bool IsTrial { get { return _isTrial; } set { _isTrial = value; } }
        public bool IsOnDemand { get { return _isOnDemand; } set { _isOnDemand = value; } }
        public bool IsValid { get { return _isValid; } set { _isValid = value; } }
        /// <summary>
        /// Info sets this to true only when the license is valid and neither trial nor on demand.
        /// </summary>
        public bool IsInfinity { get { return _isInfinity; } set { _isInfinity = value; } }
        public bool NoLicense { get { return _noLicense; } set { _noLicense = value; } }
        public int? MaxDays { get { return _maxDays; } set { _maxDays = value; } }
        public int? DaysLeft { get { return _daysLeft; } set { _daysLeft = value; } }
        public int UsersNum { get { return _usersNum; } set { _usersNum = value; } }
        public string OfflineCode { get { return _offlineCode; } set { _offlineCode = value; } }
        public string HsContactId { get { return _hsContactId; } set { _hsContactId = value; } }
        public string DateExpires { get { return _dateExpires; } set { _dateExpires = value; } }
        public bool HasDateExpires { get { return _hasDateExpires; } set { _hasDateExpires = value; } }
    }
}
