/*
 * Holds a user's system key and display name as two plain strings.
 */
namespace MiriTia.Common.Helpers
{
    public class UserInfo
    {
        public string SystemKey { get; set; }

        public string DisplayName { get; set; }
    }
}
