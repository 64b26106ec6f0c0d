/*
 * Picks direction class markers from the current UI culture, with a query-string override for the
 * full variant.
 */
using Microsoft.SharePoint;
using System.Threading;
using System.Web;

namespace MiriTia.Foundation.Common.Helpers
{
    public static class MiriTiaUtilities
    {
        public static string GetLocalDirection()
        {
            if (!SPRegionalSettings.IsRightToLeftLocale(Thread.CurrentThread.CurrentUICulture.LCID)) return "";
            return "big-right";
        }

        public static string GetLocalDirectionFull()
        {
            // A right-to-left culture always yields direction-rtl. A left-to-right culture yields
            // it only when the Direction query value equals "rtl" exactly, so a missing or "RTL"
            // value gives direction-ltr.
            if (!SPRegionalSettings.IsRightToLeftLocale(Thread.CurrentThread.CurrentUICulture.LCID))
                if (HttpContext.Current.Request.QueryString["Direction"] != "rtl") return "direction-ltr";
            return "direction-rtl";
        }
    }
}
