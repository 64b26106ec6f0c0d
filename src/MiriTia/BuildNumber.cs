/*
 * Stores a build number string per request in HttpContext.Current.Items, under a key read once
 * from StringTable offset 1261.
 */
using System.Net.Http;
using System.Web;
using MiriTia.Common.Helpers;
using ServiceStack.Text;
using Licensing;
namespace MiriTia {
    public static class BuildNumber
    {
        static string KEY = StringTable.ReadString(1261);
        public static string Value
        {
            get { return HttpContext.Current.Items[ KEY ] as string; }
            set { HttpContext.Current.Items[ KEY ] = value; }
        }
    }
}
