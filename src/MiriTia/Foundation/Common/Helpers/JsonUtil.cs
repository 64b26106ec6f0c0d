/*
 * Wraps ServiceStack.Text serialization in a config scope that keeps null members and omits type
 * info; the scope lasts only for each using block.
 */
using ServiceStack.Text;

namespace MiriTia.Foundation.Common.Helpers
{
    public static class JsonUtil
    {
        public static string ToStr(object obj, bool camelCaseNames = false)
        {
            using (JsConfig.With(includeNullValues: true, excludeTypeInfo: true, emitCamelCaseNames: camelCaseNames))
                return JsonSerializer.SerializeToString(obj);
        }

        /// <summary>
        /// Defaults to camelCase and turns escaped ampersands into %26; a null result becomes the
        /// text undefined for use in script.
        /// </summary>
        public static string ToJsStr(object obj, bool camelCaseNames = true)
        {
            using (JsConfig.With(includeNullValues: true, excludeTypeInfo: true, emitCamelCaseNames: camelCaseNames))
            {
                var rawString = JsonSerializer.SerializeToString(obj);
                return rawString != null ? rawString.Replace(@"\u0026", "%26") : "undefined";
            }
        }
        
        public static T FromStr<T>(string value)
        {
            return JsonSerializer.DeserializeFromString<T>(value);
        }

        /// <summary>
        /// Round-trips through camelCase JSON, so member names come out camelCase; for example,
        /// DateSaved becomes dateSaved.
        /// </summary>
        public static JsonObject ToObj(object value)
        {
            return JsonObject.Parse(ToStr(value, true));
        }
    }
}
