using System.Text.RegularExpressions;

namespace MiriTia.Common.Helpers.Extensions
{
    public static class HtmlExtension
    {
        /// <summary>
        /// Drops Microsoft Word's leftover markup: conditional comments, o:p tags and Mso classes.
        /// </summary>
        public static string FixHtml(this string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            html = Regex.Replace(html, @"<!--\[if[\s\S]*?<!\[endif\]-->", "", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</?o:p\s*/?>", "", RegexOptions.IgnoreCase);
            return Regex.Replace(html, @"\s+class=(""Mso[^""]*""|'Mso[^']*'|Mso[^\s>]*)", "", RegexOptions.IgnoreCase);
        }
    }
}
