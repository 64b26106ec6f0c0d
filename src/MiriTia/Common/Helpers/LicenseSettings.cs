using System.Collections.Generic;
using System.Linq;
using System.Text;
using LogicNP.CryptoLicensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using MiriTia.Foundation.Common.Helpers;
using ServiceStack.Text;

namespace MiriTia.Common.Helpers
{
    /// <summary>
    /// Loads the product licence from the farm (or one server) and reads what it grants.
    /// </summary>
    public class LicenseSettings
    {
        private const string LicensedUsersKey = "MiritiaLicenseUsers";

        /// <summary>
        /// The farm's licence, with its status checked afresh.
        /// </summary>
        public SPCryptoLicense LoadLicense()
        {
            return LoadLicense(SPFarm.Local, null);
        }

        /// <summary>
        /// The farm's licence under a name, which caches its status in application state.
        /// </summary>
        public SPCryptoLicense LoadLicense(string name)
        {
            return LoadLicense(SPFarm.Local, name);
        }

        /// <summary>
        /// The licence kept in the given farm's or server's property table.
        /// </summary>
        public SPCryptoLicense LoadLicense(SPPersistedObject farmOrServer)
        {
            return LoadLicense(farmOrServer, null);
        }

        private static SPCryptoLicense LoadLicense(SPPersistedObject owner, string name)
        {
            var license = new SPCryptoLicense(owner.Id.ToString(), name, owner.Properties);
            license.Load();
            return license;
        }

        public static bool IsEvaluation(CryptoLicense license)
        {
            return license.IsEvaluationLicense();
        }

        public static bool IsOnDemand(CryptoLicense license)
        {
            return UserDataValue(license, "OnDemand") == "true";
        }

        public static bool NoLicense(CryptoLicense license)
        {
            return string.IsNullOrEmpty(license.LicenseCode);
        }

        public static string HsContactId(CryptoLicense license)
        {
            return UserDataValue(license, "HsContactId");
        }

        /// <summary>
        /// How many users the licence counts; 0 when it sets no limit.
        /// </summary>
        public static int GetNumberOfUsers(CryptoLicense license)
        {
            int users;
            return int.TryParse(UserDataValue(license, "Users"), out users) ? users : 0;
        }

        /// <summary>
        /// The login names of the licensed users, as the Licensing page saves them.
        /// </summary>
        public static List<string> GetSavedUsers()
        {
            var usersBytes = SPFarm.Local.Properties[LicensedUsersKey] as byte[];
            var json = usersBytes == null ? null : Encoding.Unicode.GetString(usersBytes);
            if (string.IsNullOrEmpty(json))
                return new List<string>();
            return JsonUtil.FromStr<List<MiriTiaUser>>(json).Select(u => u.LoginName).ToList();
        }

        /// <summary>
        /// Whether the current user is among the first userCount licensed users.
        /// </summary>
        public static bool IsSpUser(int userCount)
        {
            var user = SPContext.Current.Web.CurrentUser;
            return user != null && GetSavedUsers().Take(userCount).Contains(user.LoginName.Trim().ToLower());
        }

        /// <summary>
        /// A value of the licence's user data, a JSON object; null when it has none.
        /// </summary>
        private static string UserDataValue(CryptoLicense license, string key)
        {
            if (string.IsNullOrEmpty(license.UserData))
                return null;
            var userData = JsonObject.Parse(license.UserData);
            return userData.ContainsKey(key) ? userData[key] : null;
        }
    }
}
