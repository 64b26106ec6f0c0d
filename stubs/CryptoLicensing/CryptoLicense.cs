// Stand-in for LogicNP CryptoLicensing, a commercial library that is not served here. It holds the
// members this project calls and no validation key, so no licence code is ever verified: a code is
// either missing or fails verification, and nothing it would carry (dates, usage days, user data)
// is ever read from it. No key is made for it.
using System;
using System.Security.Cryptography;
using System.Text;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        Valid,
        NotValidated,
        InvalidSignature,
        Expired
    }

    public class CryptoLicense : IDisposable
    {
        public string LicenseCode { get; set; }

        /// <summary>Without a validation key a code can't be verified, so no status is Valid.</summary>
        public LicenseStatus Status
        {
            get { return string.IsNullOrEmpty(LicenseCode) ? LicenseStatus.NotValidated : LicenseStatus.InvalidSignature; }
        }

        // Read from a verified code only; none is ever verified here.
        public bool HasDateExpires { get { return false; } }
        public DateTime DateExpires { get { return DateTime.MaxValue; } }
        public int RemainingUsageDays { get { return 0; } }
        public int MaxUsageDays { get { return 0; } }
        public string UserData { get { return string.Empty; } }

        public bool IsEvaluationLicense()
        {
            return false;
        }

        /// <summary>This library keeps no licence storage of its own.</summary>
        public virtual bool Load()
        {
            return false;
        }

        public virtual bool Save()
        {
            return false;
        }

        public virtual byte[] GetLocalMachineCode()
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                var code = new byte[4];
                Array.Copy(hash, code, code.Length);
                return code;
            }
        }

        public string GetLocalMachineCodeAsString()
        {
            return Convert.ToBase64String(GetLocalMachineCode());
        }

        /// <summary>Drops the code and returns the deactivation code for this machine.</summary>
        public string Deactivate()
        {
            LicenseCode = string.Empty;
            return GetLocalMachineCodeAsString();
        }

        public string GetAllStatusExceptionsAsString()
        {
            switch (Status)
            {
                case LicenseStatus.NotValidated:
                    return "  - A valid license code or key is required.";
                case LicenseStatus.InvalidSignature:
                    return "  - The license code could not be verified: no validation key is set.";
                default:
                    return string.Empty;
            }
        }

        public void Dispose() { }
    }
}
