/*
 * Lets any object or string call JsonUtil's ToStr and FromStr as extension methods, forwarding
 * every argument unchanged, including the camelCase flag.
 */
using MiriTia.Foundation.Common.Helpers;

namespace MiriTia.Foundation.Common.Extensions
{
    public static class JsonExtension
    {
        public static string ToStr(this object value, bool camelCaseNames = false)
        {
            return JsonUtil.ToStr(value, camelCaseNames);
        }

        public static T FromStr<T>(this string value)
        {
            return JsonUtil.FromStr<T>(value);
        }
    }
}
