/*
 * Writes diagnostic messages to the SharePoint unified logging service and posts usage events as
 * URL-encoded JSON to a remote endpoint. WriteAMessage is the single path into the trace log, and
 * WriteErrorMessage and the DEBUG-only overload forward to it with a fixed source. WriteEvent
 * gathers farm, version, page and user details through GetSourceClient and GetUserData, then sends
 * them with one shared HttpClient without waiting for the response. Exceptions in both paths are
 * caught inside these methods, and event failures are turned into a trace message.
 */
using Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using MiriTia.Foundation.Common.Helpers;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Web;

namespace MiriTia.Common.Helpers
{
    public static class Log
    {
        /// <summary>
        /// ThreadStatic gives each thread its own flag, and the initializer runs only on the thread
        /// that first touches the class, so other threads start with false.
        /// </summary>
        [ThreadStatic]
        public static bool GlobalInstallRunning = false;

        /// <summary>
        /// One client for every event post, so no post leaves a client and its sockets behind.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// A diagnostics category named after the source is built on each call, and any exception
        /// from the SharePoint service is swallowed so a failed trace does not reach the caller.
        /// </summary>
        public static void WriteAMessage(string source, string message)
        {
            try
            {
                SPDiagnosticsCategory category = new SPDiagnosticsCategory(source, TraceSeverity.High, EventSeverity.Error);
                SPDiagnosticsService.Local.WriteTrace(0, category, TraceSeverity.High, StringTable.ReadString(2983), message);
            }
            catch { }
        }

        /// <summary>
        /// Calls to this overload are dropped at compile time unless DEBUG is defined, so release
        /// builds keep WriteErrorMessage as the fixed-source path.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteAMessage(string message)
        {
            WriteAMessage(StringTable.ReadString(2990), message);
        }

        public static void WriteErrorMessage(string message)
        {
            WriteAMessage(StringTable.ReadString(2990), message);
        }

        public static void WriteEvent(string action, object extraData = null, object license = null, SPWeb targetWeb = null)
        {
            try
            {
                // Two specific actions are dropped while GlobalInstallRunning is set on this
                // thread; every other action is still posted.
                if (action == StringTable.ReadString(3011) || action == StringTable.ReadString(3026))
                {
                    if (Log.GlobalInstallRunning)
                        return;
                }

                var consumerUrl = StringTable.ReadString(3045);
                var spContext = SPContext.Current;
                var httpContext = HttpContext.Current;

                // The farm id is Base64-encoded from the ASCII bytes of its text form, which gives
                // one identifier per farm.
                var server = Convert.ToBase64String(Encoding.ASCII.GetBytes(SPFarm.Local.Id.ToString()));
                var sourceClient = GetSourceClient();
                var versionSpaSource = StringTable.ReadString(3150) + sourceClient;
                var versionSpaSourceCode = StringTable.ReadString(3157) + sourceClient;

                // These defaults are sent as empty values when there is no SharePoint or HTTP
                // context.
                var url = "";
                var urlReferrer = "";
                object userData = new { };

                if (spContext != null)
                {
	                url = spContext.Web != null ? spContext.Web.Url : "";
                    // The caller-supplied web is used only when the context web gives no URL.
                    if (string.IsNullOrWhiteSpace(url) && targetWeb != null)
                    {
                        url = targetWeb.Url;
                    }

                    userData = GetUserData(spContext);
                }

                if (httpContext != null)
                {
	                // urlReferrer holds the URL of the current request, not the Referer header.
	                urlReferrer = httpContext.Request != null ? httpContext.Request.Url.ToString() : "";
                }
                var kpiInfo = new
                {
                    server,
                    action,
                    version = CurrentVersion.Value,
                    versionProduct = StringTable.ReadString(3180),
                    extraInfo = extraData,
                    versionSpaSource,
                    versionSpaSourceCode,
                    url,
                    urlReferrer,
                    userInfo = userData,
                    licenseInfo = license
                };
                {
                    // The whole payload is serialized to JSON, URL-encoded and appended to a fixed
                    // prefix, so it reaches the endpoint as one encoded value.
                    var httpContent = new StringContent(StringTable.ReadString(3203) + HttpUtility.UrlEncode(JsonUtil.ToStr(kpiInfo, true)), Encoding.UTF8, StringTable.ReadString(3214));
                    // The returned task is not awaited, so WriteEvent returns without waiting for
                    // the response.
                    httpClient.PostAsync(consumerUrl, httpContent);
                }
            }
            catch (Exception ex)
            {
                WriteErrorMessage(StringTable.ReadString(3281) + ex);
            }
        }

        private static object GetUserData(SPContext context)
        {
            try
            {
                // A null web or user falls through to the empty object at the end, the same result
                // as an exception.
                var currentUser = context.Web?.CurrentUser;
                if (currentUser != null)
                {
                    var systemUserKey = currentUser.SystemUserKey;
                    // The user name and the domain name keep only the text after the same marker,
                    // through StrAfter, and a blank source gives an empty string.
                    var userName = !string.IsNullOrWhiteSpace(currentUser.SystemUserKey)
	                    ? systemUserKey.StrAfter(StringTable.ReadString(2643))
	                    : "";
                    var email = currentUser.Email;
                    var domainName = !string.IsNullOrWhiteSpace(currentUser.LoginName)
	                    ? currentUser.LoginName.StrAfter(StringTable.ReadString(2643))
	                    : "";
                    var displayName = currentUser.Name;

                    return new
                    {
                        userName,
                        email,
                        domainName,
                        displayName
                    };
                }
            }
            catch (Exception ex)
            {
                WriteErrorMessage(StringTable.ReadString(3281) + ex);
            }

            return new { };
        }

        private static string GetSourceClient()
        {
            // Major version 16 selects the second source code, and every other farm version keeps
            // the default.
            var farmVersion = SPFarm.Local.BuildVersion;
            var versionSpaSourceCode = StringTable.ReadString(3360);
            if (farmVersion.Major == 16)
            {
                versionSpaSourceCode = StringTable.ReadString(3369);
            }

            return versionSpaSourceCode;
        }
    }
}
