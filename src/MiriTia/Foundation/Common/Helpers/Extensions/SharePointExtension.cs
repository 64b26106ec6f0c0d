/*
 * Extension helpers over SharePoint objects for typed field reads and the current user's identity.
 */
using Microsoft.SharePoint;
using MiriTia.Common.Helpers;

namespace MiriTia.Foundation.Common.Helpers.Extensions
{
    public static class SharePointExtension
    {
        /// <summary>
        /// Returns defaultValue when the field is absent or its value is null; otherwise it casts
        /// directly, so a stored value of another type, such as a double read as int, throws
        /// InvalidCastException.
        /// </summary>
        public static T ValueOrDefault<T>(this SPListItem item, string fieldDisplayName, T defaultValue = default(T))
        {
            if (item.Fields.ContainsField(fieldDisplayName))
            {
                if (item[fieldDisplayName] != null)
                {
                    return (T) item[fieldDisplayName];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns null when the request has no current user. SystemKey is the login name passed
        /// through StrAfter with "|" and lowercased, and it is the key the customization ownership
        /// check compares.
        /// </summary>
        public static UserInfo CurrentUserInfo(this SPContext context)
        {
            var spUser = context.Web.CurrentUser;
            if (spUser == null)
                return null;

            return new UserInfo() { SystemKey = spUser.LoginName.StrAfter("|").ToLower(), DisplayName = spUser.Name };
        }
    }
}
