/*
 * Exposes two strings read from StringTable offsets 1209 and 1226 when the class is first used.
 */
using Licensing;
using Microsoft.SharePoint;
using System.Net.Http;
namespace MiriTia
{
    public static class CurrentVersion
    {
        public static string Value = StringTable.ReadString(1209);
        public static string Bump = StringTable.ReadString(1226);
    }
}
