namespace MiriTia.Common.Helpers
{
    public static class StringExtension
    {
        /// <summary>
        /// The text after the last separator; the whole text when there is none.
        /// </summary>
        public static string StrAfter(this string value, string separator)
        {
            int index = value.LastIndexOf(separator);
            return index < 0 ? value : value.Substring(index + separator.Length);
        }
    }
}
