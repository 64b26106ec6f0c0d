/*
 * Extends the licensing library's license class so a license is read from and written to a
 * caller-supplied property hashtable, with its status cached in ASP.NET application state. Load
 * takes the license code from that table and Save writes it back. Both work with a checksum value
 * kept in the same table, so a cached status that no longer matches is dropped. Status2 serves the
 * cached status and clears it on the 1st and 20th of the month, and Info turns the status and
 * settings into a LicenseInfo summary. Every cache helper treats a missing HTTP context as an
 * empty cache.
 */
using Licensing;
using LogicNP.CryptoLicensing;
using System;
using System.Collections;
using System.Linq;
using System.Web;

namespace MiriTia.Common.Helpers
{
    public class SPCryptoLicense : CryptoLicense
    {
        #region Fields and properties
        string _machineCode;
        string _licenseName;
        Hashtable _licenseProperties;
        /// <summary>
        /// Key under which the license code itself is stored in the property table.
        /// </summary>
        string _firstChecksumPropertyKey = StringTable.ReadString(2646);
        /// <summary>
        /// Key of the checksum value, used both in the property table and in application state.
        /// </summary>
        string _firstChecksumPropertyValue = StringTable.ReadString(2764);
        /// <summary>
        /// Application-state key that holds the day the cache was last cleared on a reset day, so
        /// the clearing happens once per such day.
        /// </summary>
        string _ignoreCacheKey = StringTable.ReadString(2837);
        /// <summary>
        /// Application-state key for the cached status, which is stored as an int.
        /// </summary>
        string _statusCacheKey = StringTable.ReadString(2910);

        private void RemoveCachedStatus()
        {
            if (CacheHasKey(this._statusCacheKey))
            {
                HttpContext.Current.Application.Remove(this._statusCacheKey);
            }
        }

        #endregion

        #region Contructors

        public SPCryptoLicense()
        {
        }

        /// <summary>
        /// With no license name the checksum is renewed at once, which also clears any cached
        /// status.
        /// </summary>
        public SPCryptoLicense(string machineCode, string name, Hashtable properties)
        {
            this._machineCode = machineCode;
            this._licenseName = name;
            this._licenseProperties = properties;

            if (string.IsNullOrEmpty(this._licenseName))
                this.RenewFirstChecksumPropertyValue();
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// A supplied machine code replaces the hardware-derived one with the four bytes of its
        /// string hash, so the same string gives the same code within one process.
        /// </summary>
        public override byte[] GetLocalMachineCode()
        {
            if (!string.IsNullOrEmpty(this._machineCode))
                return BitConverter.GetBytes(this._machineCode.GetHashCode());

            return base.GetLocalMachineCode();
        }

        /// <summary>
        /// Loads a stored license into this instance.
        /// Overwrites <see cref="CryptoLicense.Load"/>.
        /// </summary>
        public override bool Load()
        {
            var code = string.Empty;
            if (this._licenseProperties != null)
            {
                if (this._licenseProperties.ContainsKey(this._firstChecksumPropertyKey))
                {
                    // A missing, non-string or empty entry makes Load return false and leaves
                    // LicenseCode unchanged.
                    if (!string.IsNullOrEmpty(code = this._licenseProperties[this._firstChecksumPropertyKey] as string))
                    {
                        this.LicenseCode = code;
                        // The checksum last seen in application state is compared with the one in
                        // the table. The current value is then stored so that later loads compare
                        // against it.
                        var currentFirstChecksumPropertyValue = CacheGetString(this._firstChecksumPropertyValue);
                        if (currentFirstChecksumPropertyValue != FirstChecksumPropertyValue)
                        {
                            // if we go here the license has been uninstalled/installed from another MiriTia Base farm
                            RemoveCachedStatus();
                        }
                        CacheSetString(this._firstChecksumPropertyValue, FirstChecksumPropertyValue);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the currently loaded license.
        /// Overwrites <see cref="CryptoLicense.Save"/>.
        /// </summary>
        public override bool Save()
        {
            // Renewing first gives this save a fresh checksum and clears the cached status before
            // the code is written.
            RenewFirstChecksumPropertyValue();
            try
            {
                if (this._licenseProperties != null)
                {
                    // An empty code removes the entry rather than storing an empty string, which
                    // Load would reject anyway.
                    if (string.IsNullOrEmpty(this.LicenseCode))
                        this._licenseProperties.Remove(this._firstChecksumPropertyKey);
                    else
                        this._licenseProperties[this._firstChecksumPropertyKey] = this.LicenseCode;

                    return true;
                }
                // Without a property table the library's own storage is used.
                return base.Save();
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Additional methods and properties

        
        /// <summary>
        /// Returns the current status of the license.
        /// Overwrites <see cref="CryptoLicense.Status"/>.
        /// </summary>
        public LicenseStatus Status2
        {
            get
            {
                // Unnamed licenses skip the cache and ask the library for the status on every
                // read.
                if (string.IsNullOrEmpty(this._licenseName))
                {
                    return Status;
                }

                // ignore cache in first/twentieth day of month
                if (DateTime.Now.Day == 1 || DateTime.Now.Day == 20)
                {
                    if (!CacheHasKey(this._ignoreCacheKey)
                        || ((DateTime)HttpContext.Current.Application[this._ignoreCacheKey] != DateTime.Today)
                        )
                    {
                        if (HttpContext.Current != null)
                        {
                            HttpContext.Current.Application[this._ignoreCacheKey] = DateTime.Today;
                        }
                        RemoveCachedStatus();
                    }
                }

                // On a cache miss the status is computed and stored for the next read.
                var status = GetCache();
                if (!status.HasValue)
                    return SetAndGetGachedStatus();

                return status.Value;

            }
        }

        /// <summary>
        /// The cache comparison is made with this value to prevent cache from
        /// another installation from altering the status of this one.
        /// </summary>
        string FirstChecksumPropertyValue
        {
            get
            {
                // Called only from Load, after the table has been checked for null.
                if (this._licenseProperties.ContainsKey(this._firstChecksumPropertyValue))
                    return this._licenseProperties[this._firstChecksumPropertyValue] as string;

                return string.Empty;
            }
        }

        /// <summary>
        /// Each time the license is installed (not loaded) change this value
        /// to prevent cache from another installation from altering
        /// the status of this one
        /// </summary>
        void RenewFirstChecksumPropertyValue()
        {
            if (this._licenseProperties != null)
                this._licenseProperties[this._firstChecksumPropertyValue] = (DateTime.Now - new DateTime(1989, 11, 29)).TotalMilliseconds.ToString();
            RemoveCachedStatus();
        }

        LicenseStatus? GetCache()
        {
            if (CacheHasKey(this._statusCacheKey))
            {
                // The int stored by SetAndGetGachedStatus is unboxed back to the enum.
                return (LicenseStatus)HttpContext.Current.Application[this._statusCacheKey];
            }

            return null;
        }

        LicenseStatus SetAndGetGachedStatus()
        {
            var status = Status;
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Application[this._statusCacheKey] = (int)status;
            }

            return status;
        }
        #endregion

        #region Utils

        bool CacheHasKey(string key)
        {
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Application.AllKeys.Contains(key);
            }

            return false;
        }
        string CacheGetString(string key)
        {
            if (HttpContext.Current == null || !HttpContext.Current.Application.AllKeys.Contains(key))
                return string.Empty;

            // A non-string value under the key gives null rather than an empty string.
            return HttpContext.Current.Application[key] as string;
        }

        bool CacheSetString(string key, string value)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Application[key] = value;
                return true;
            }

            return false;
        }

        #endregion

        #region Methods for MiriTia Support

        public object Info()
        {
            var toReturn = new LicenseInfo
            {
                IsOnDemand = LicenseSettings.IsOnDemand(this),
                IsTrial = LicenseSettings.IsEvaluation(this),
                IsValid = Status2 == LicenseStatus.Valid,
                OfflineCode = GetLocalMachineCodeAsString(),
                HsContactId = LicenseSettings.HsContactId(this),
                NoLicense = LicenseSettings.NoLicense(this)
            };

            // Infinity means the license is valid and neither trial nor on demand, so no day count
            // is filled in for it.
            toReturn.IsInfinity = toReturn.IsValid && !(toReturn.IsTrial || toReturn.IsOnDemand);

            if (toReturn.IsValid)
            {
                if (toReturn.IsTrial)
                {
                    // The count includes the expiry day: an expiry 2.5 days away gives a TimeSpan
                    // whose Days is 2, plus 1 makes 3. Without an expiry date the library's
                    // remaining usage days are used.
                    toReturn.DaysLeft = HasDateExpires
                        ? (DateExpires - DateTime.Now).Days + 1
                        : RemainingUsageDays;
                    toReturn.MaxDays = (int)MaxUsageDays;
                }
                else
                {

                    if (toReturn.IsOnDemand)
                    {
                        toReturn.DaysLeft = HasDateExpires
                        ? (DateExpires - DateTime.Now).Days + 1
                        : RemainingUsageDays;
                        toReturn.MaxDays = (int)MaxUsageDays;
                    }

                    // The user count is read for every valid license that is not trial, on-demand
                    // ones included.
                    toReturn.UsersNum = LicenseSettings.GetNumberOfUsers(this);
                }
            }

            return toReturn;

        }
        #endregion
    }
}
