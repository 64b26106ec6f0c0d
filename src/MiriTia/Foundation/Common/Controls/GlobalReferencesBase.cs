/*
 * Builds the client-side start-up script for a SharePoint page during PreRender and registers it
 * on the page. OnPreRender first applies any pending branding export stored on the web, then
 * gathers license state, branding settings and the configured OData integrations. It passes them
 * to RegisterBrandingScript, which writes one script block of JavaScript globals. SetScriptValues
 * then registers the shared script references. The methods share state through the request's
 * HttpContext items (the branding-saved, platform, assets-required and auto-init keys), so their
 * order inside OnPreRender matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using LogicNP.CryptoLicensing;
using MiriTia.Common.Helpers;
using ServiceStack.Text;
using MiriTia.Foundation.Common.Helpers;
using MiriTia.Foundation.Common.Infrastructure;
using MiriTia.Foundation.Common.Metadata;
using MiriTia.Foundation.Common.Helpers.Extensions;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using System.Text.RegularExpressions;
namespace MiriTia.Foundation.Common.Controls
{
    public class GlobalReferencesBase : UserControl
    {
        private Regex _websitePathInScriptPath = new Regex(@"^(?<Root>/websitePath/)");

        public GlobalReferencesBase()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Builds the page's script definitions once every control of the page has loaded, before
        /// the admin pages' own PreRender reads Constants.BrandingSavedKey.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The export runs before the branding settings are read below, so the settings object
            // is built only after any pending export write has been made.
            CheckBrandingExport();

            var licenseInfo = GetCurrentLicenseInfo();
            // The read-only settings are passed to HandleSavingBranding and
            // RegisterBrandingScript, and their integrations and caching objects are also read
            // here. A missing integrations or caching object is replaced by an empty JsonObject,
            // so later lookups never see null.
            var readOnlySettings = new BrandingSettings().AsReadOnly;
            bool currentUserIsAuthor;
            bool inheritAndImSubsite;
            // licenseInfo.EditingEnabled chooses between the ThemeCss and ThemeCssReadOnly keys.
            // currentUserIsAuthor comes back true only when the stored customizator id matches the
            // current user.
            var brandingConfig = HandleSavingBranding(readOnlySettings, licenseInfo.EditingEnabled, out currentUserIsAuthor, out inheritAndImSubsite);
            if (currentUserIsAuthor)
            {
                // The web's ID is both the script key and the brandingData property name, so the
                // branding module script registers at most once per web on a page.
                HandleCurrentUserCustomization(SPContext.Current.Web.ID.ToString());
            }

            var integrations = readOnlySettings.IntegrationsSettings ?? new JsonObject();
            var serviceNames = new List<string>();
            // Only keys ending in "_OdataService" count; for example "Sales_OdataService" yields
            // the name "Sales", a startup script keyed "RibbonServiceSales", and "Sales" in the
            // comma-joined list passed below.
            foreach (var key in integrations.Keys.Where(k => k.EndsWith("_OdataService")))
            {
                var name = key.Substring(0, key.Length - "_OdataService".Length);
                HandleServiceRibbonConnections(integrations, name, RegisterStartupScript);
                serviceNames.Add(name);
            }

            // The blocks carry their own script tags.
            Action<string, string> registerBlock = (key, script) => Page.ClientScript.RegisterClientScriptBlock(GetType(), key, script);
            // Any farm build whose major version is not 14 is treated as SP2013.
            var spVersion = SPFarm.Local.BuildVersion.Major == 14 ? SPVersion.SP2010 : SPVersion.SP2013;
            // IsEdit is turned into the literal text "true" or "false", which is written into the
            // script unquoted as a boolean.
            RegisterBrandingScript(spVersion, IsEdit() ? "true" : "false", registerBlock, licenseInfo, readOnlySettings,
                string.Join(",", serviceNames), brandingConfig, integrations, readOnlySettings.CachingSettings ?? new JsonObject());
            // A missing or non-bool AssetsRequiredKey item counts as false, so the ReadyAll hook
            // is then left out.
            SetScriptValues(Context.Items[Constants.AssetsRequiredKey] as bool? == true, registerBlock);
        }

        /// <summary>
        /// Concatenates one script block of page globals (version, platform, branding sizes, ribbon
        /// services, adapter metadata, configuration, license data and farm id). It registers the
        /// block under a single fixed key. The optional CDN path block, when enabled, is prepended
        /// to the same string.
        /// </summary>
        private void RegisterBrandingScript(SPVersion spVersion, string edit, Action<string, string> registerScript, GlobalReferencesBase.LicenseInfo currentLicenseInfo, ReadOnlyBrandingSettings brandingSettings, string ribbonConnectionsString, JsonObject svuconfig, JsonObject connections, JsonObject readOnlyConfig)
        {
            var metadataService = new MiriTiaMetadataService();

            // The enum name minus its first two characters gives the folder suffix;
            // SPVersion.SP2013 gives "/_layouts/15/MiriTia/Foundation/Common2013".
            var platform = "/_layouts/15/MiriTia/Foundation/Common" + spVersion.ToString().Substring(2);

            // A non-empty string stored under PlatformKey in the request items replaces the
            // computed platform path; an empty or non-string value leaves it unchanged.
            if (HttpContext.Current.Items.Contains(Constants.PlatformKey))
            {
                if (!String.IsNullOrEmpty(HttpContext.Current.Items[Constants.PlatformKey] as String))
                {
                    platform = HttpContext.Current.Items[Constants.PlatformKey] as String;
                }
            }

            var cdnDefinitions = "";

            var cdnConfig = svuconfig.Object("common-client");
            if (cdnConfig != null)
            {
                // The comparison is an exact string match, so only the value "true" enables the
                // CDN path block; "True" or a boolean stored differently does not.
                if (cdnConfig["enable-cdn-definitions"] == "true")
                {
                    cdnDefinitions += getCDNDefinitions();
                    cdnDefinitions += "\n\n";
                }
            }

            var metadata = metadataService.GetAllMetaData();

            var ribbonServicesJson = GetRibbonConnections(spVersion);
            var cdnReferences = GetCdnReferences();

            // isWelcomePage falls back to false when there is no SharePoint context or page info;
            // the isEdit line is skipped only for an empty edit string, which OnPreRender never
            // passes.
            cdnDefinitions += @"<script type=""text/javascript"">" + "\n" +
                       "\t" + @"var version = """ + CurrentVersion.Value + @""";" + "\n" +
                       "\t" + (String.IsNullOrEmpty(edit) ? "" : @"var isEdit = " + edit + @";") +
                       @"
                        var platform = """ + platform + @""";
                        var hasServices = false;
                        var isWelcomePage = " + (SPContext.Current?.ContextPageInfo?.IsWebWelcomePage == true).ToString().ToLower() + @";";
            // Border size, corner radius and colour are written as quoted JavaScript strings.
            if (brandingSettings != null)
            {
                cdnDefinitions += @"
                    var customBorderSize = """ + JsonUtil.ToStr(brandingSettings.BorderSize,false) + @""";
                    var customCornerRadius = """ + JsonUtil.ToStr(brandingSettings.CornerRadius, false) + @""";
                    var customBorderColor = """ + JsonUtil.ToStr(brandingSettings.BorderColor, false) + @""";";
            }

            var licInfoJson = JsonUtil.ToStr(
                new {
                    LicenseType = currentLicenseInfo.LicenseType,
                    ExpirationDate = currentLicenseInfo.ExpirationDate,
                    Expired = currentLicenseInfo.Expired,
                    OnDemandExpirationDate = currentLicenseInfo.OnDemandExpirationDate,
                    NumOfUsers = currentLicenseInfo.NumOfUsers,
                    EditingEnabled = currentLicenseInfo.EditingEnabled,
                    ReplaceEnabled = currentLicenseInfo.ReplaceEnabled,
                    HubSpotContactId = currentLicenseInfo.HubSpotContactId,
                    UserNotAllowed = currentLicenseInfo.UserNotAllowed
                }, false);

            // The farm GUID's 36-character string is base64-encoded from ASCII, giving a
            // 48-character value with no quotes to escape.
            var encodedFarmId = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(SPFarm.Local.Id.ToString()));

            // These values sit inside single-quoted JavaScript literals passed to JSON.parse.
            // Anything inserted here must already be escaped for a JS string (ToJsStr).
            // ribbonServicesJson and cdnReferences come from methods that return ToJsStr output.
            // ribbonConnectionsString joins stored service names, so it is escaped here.
            cdnDefinitions = cdnDefinitions + @"
			  var ribbonServicesJson = JSON.parse('" + ribbonServicesJson + @"');
			  var cdnReferences = JSON.parse('" + cdnReferences + @"');
			  var viewAdapters = JSON.parse('" + JsonUtil.ToJsStr(metadata.EngineMetadata, false) + @"');
			  var formAdapters = JSON.parse('" + JsonUtil.ToJsStr(metadata.InserterMetadata, true) + @"');
              var MiriTiaConfig = JSON.parse('" + JsonUtil.ToJsStr(connections, false) + @"');
			  var ribbonSvuResources = JSON.parse('" + JsonUtil.ToJsStr(readOnlyConfig, false) + @"');
			  var deleteActionEnabled = " + currentLicenseInfo.DeleteActionEnabled.ToString().ToLower() + @";
			  var editingDisabledDescription = '" + JsonUtil.ToJsStr(currentLicenseInfo.EditingDisabledDescription, true) + @"';" +
               (currentLicenseInfo.ExpirationDate.HasValue ? @"var expirationDate = '" + JsonUtil.ToJsStr(currentLicenseInfo.ExpirationDate.Value, true) + "';" : "") +
               @"var ribbonSvuConfig = JSON.parse('" + JsonUtil.ToJsStr(svuconfig, true) + @"');
			  var ribbonConnectionsString = '" + HttpUtility.JavaScriptStringEncode(ribbonConnectionsString) + @"';
			  var licenseInfo = JSON.parse('" + licInfoJson + @"');
              var encodedFarmId = '" + encodedFarmId + @"';
			</script>" + "\n";

            // Everything goes out under one key, so a second call with the same key on the same
            // page adds nothing.
            registerScript("_controlTemplateCdnDefinitions_", cdnDefinitions);
        }

        /// <summary>
        /// Registers the two adapter global scripts and optionally queues ReadyAll on the
        /// SharePoint body-load list. The whole step is skipped when auto-init has been disabled
        /// for the request.
        /// </summary>
        private static void SetScriptValues(bool commonFunctionsFileFound,Action<string, string> registerScript)
        {
            // Scripts are emitted when the DisableAutoInitKey item is absent or false.
            if (!HttpContext.Current.Items.Contains(Constants.DisableAutoInitKey) || !(bool)HttpContext.Current.Items[Constants.DisableAutoInitKey])
            {
                //Additional Script references
                var additionalscripts =
                    @"<script src=""" + CurrentVersion.Value + @"/layouts/MiriTia/Foundation/Common/FormAdapters/FormAdaptersGlobals.js""></script>" + "\n"
                    + @"<script src=""/layouts/MiriTia/Foundation/Common/ViewAdapters/ViewAdaptersGlobals.js""></script>" + "\n";

                // Call ReadyAll onces common_functions has been loaded
                if (commonFunctionsFileFound)
                {
                    // _spBodyOnLoadFunctionNames is SharePoint's body-load queue, so ReadyAll runs
                    // after the page loads rather than inline.
                    additionalscripts +=
                        @"<script>" +
                           "\n\t" + @" _spBodyOnLoadFunctionNames.push(""MiriTia.Foundation.Common.ReadyAll"");" +
                       "\n" + @"</script>" + "\n";
                }

                additionalscripts += "\n";

                registerScript("additionalscripts", additionalscripts);
            }
        }

        /// <summary>
        /// Returns true for New or Edit form modes, otherwise for a web part manager in Edit or
        /// Design display mode. With no SharePoint context or form context it returns false before
        /// the web part mode is checked.
        /// </summary>
        protected bool IsEdit()
        {
            if (SPContext.Current == null || SPContext.Current.FormContext == null)
            {
                return false;
            }

            if (SPContext.Current.FormContext.FormMode == SPControlMode.New ||
                SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
            {
                return true;
            }

            if (HttpContext.Current == null)
            {
                return false;
            }

            // Only a Page handler can own a WebPartManager; other handlers count as not editing.
            var page = HttpContext.Current.Handler as Page;
            if (page != null)
            {
                var wpManager = WebPartManager.GetCurrentWebPartManager(page);
                if (wpManager == null || wpManager.DisplayMode == null)
                {
                    return false;
                }
                var name = wpManager.DisplayMode.Name;
                // Display mode names are compared case-sensitively.
                return name.Equals("Edit") || name.Equals("Design");
            }
            return false;
        }

        /// <summary>
        /// The script is registered with addScriptTags true, so callers pass bare JavaScript
        /// without script tags.
        /// </summary>
        private void RegisterStartupScript(string key, string script)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), key, script, true);
        }

        /// <summary>
        /// Registers, for one integration, a startup script that sets
        /// window['&lt;name&gt;Service'], sets hasServices, and installs an OData request function
        /// that prefixes each request URL with the stored base URL.
        /// </summary>
        private void HandleServiceRibbonConnections(JsonObject connectionsList, string name, Action<string, string> registerScript)
        {
            var connection = connectionsList.Object(name + "_OdataService");
            // A missing connection object or empty OdataBaseUrl registers nothing for that name.
            var serviceUrl = connection == null ? string.Empty : connection["OdataBaseUrl"];
            if (!String.IsNullOrEmpty(serviceUrl))
            {
                // The key includes the name, so each service registers once per page. The base URL
                // and the name are stored values, so they go into the script only as escaped string
                // literals; the <name>Service global is set through window for the same reason.
                var jsName = HttpUtility.JavaScriptStringEncode(name);
                registerScript("RibbonService" + name, @"window['" + jsName + @"Service'] = '" + jsName + @"_OdataService';hasServices = true; var requestFunction = function (data, options) {var dataObject = options || {}; data = $.extend(dataObject, data); return RestUtil.GetListItems('" + HttpUtility.JavaScriptStringEncode(serviceUrl) + @"' + options.request.Url, data); }; ODataRestAdapter.RequestFunctions[window['" + jsName + @"Service']] = requestFunction;");
            }
        }

        /// <summary>
        /// Returns, as an escaped JSON array, the built-in ribbon connection entries followed by
        /// every visible item of the root web's Connections list.
        /// </summary>
        private string GetRibbonConnections(SPVersion spVersion)
        {
            List<ScriptResource> resources = new List<ScriptResource>()
            {
                new ScriptResource() {Name = "Bing Service",Adapter = Constants.ConnectionsAdapters.Connection, Id = Constants.ConnectionsAdapters.Connection, Data = new Dictionary<string,object>(){{"isDefault",true}}},
                new ScriptResource() {Name = "Connection",Adapter = Constants.ConnectionsAdapters.Connection, Id = "DefaultConnection"}
            };
            // The user and search services are added for every version except SP2010.
            if (spVersion != SPVersion.SP2010)
            {
                resources.Add(new ScriptResource() { Name = "User or People Service", Adapter = "userOrPeopleService", Id = "userOrPeopleService"});
                resources.Add(new ScriptResource() { Name = "Search", Adapter = "searchService", Id = "searchService" });
            }
            resources.Add(new ScriptResource() { Name = "REST Service", Adapter = "Rest", Id = "RestConnection", Data = new Dictionary<string, object>() { { "url", "" }, { "isServiceVisible", true } } });
            resources.Add(new ScriptResource() { Name = "OData Service", Adapter = Constants.ServicesAdapters.GenericODataService, Id = "ODataConnection", Data = new Dictionary<string, object>() { { "url", "" }, { "isServiceVisible", true } } });
            resources.Add(new ScriptResource() { Name = "Custom Service", Adapter = "customService", Id = "CustomConnection", Data = new Dictionary<string, object>() { { "url", "" }, { "isServiceVisible", true } } });
            resources.Add(new ScriptResource() { Name = "RVM Service", Adapter = "rvmService", Id = "rvmService" });
            // The site and web are opened inside the elevated delegate, because objects taken from
            // SPContext keep the current user's rights; both are disposed by the using blocks.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                using (SPWeb rootWeb = site.OpenWeb(site.RootWeb.ID))
                {
                    // Without a Connections list, only the built-in entries are returned.
                    SPList connectionsList = rootWeb.Lists.TryGetList(Constants.Lists.Connections);
                    if (connectionsList == null)
                    {
                        return;
                    }
                    // Items with empty ConnectionData are skipped; the others are parsed as JSON
                    // dictionaries.
                    foreach (SPListItem item in from SPListItem spItem in connectionsList.Items select spItem)
                    {
                        string currentAdapter = Constants.ServicesAdapters.GenericODataService,
                        data = item[Constants.Fields.ConnectionData] as string;
                        if (String.IsNullOrEmpty(data))
                        {
                            continue;
                        }
                        var dataAsJson = JsonUtil.FromStr<Dictionary<string, object>>(data);
                        // An item is included when isSpServiceVisibility is absent, or when its
                        // string value parses to true.
                        if (!dataAsJson.ContainsKey("isSpServiceVisibility") || bool.Parse(dataAsJson["isSpServiceVisibility"] as String))
                        {
                            // The adapter defaults to the generic OData adapter unless a non-empty
                            // RibbonMenuTypeIdentifier is stored.
                            if (dataAsJson.ContainsKey("RibbonMenuTypeIdentifier"))
                            {
                                if (!String.IsNullOrEmpty(dataAsJson["RibbonMenuTypeIdentifier"] as String))
                                {
                                    currentAdapter = dataAsJson["RibbonMenuTypeIdentifier"] as String;
                                }
                            }
                            // The list item ID goes into the data as RowIdentifier and into the
                            // resource id, so item 5 becomes "Connection_5".
                            dataAsJson["RowIdentifier"] = item.ID;
                            resources.Add(new ScriptResource() { Name = dataAsJson["serviceName"] as String, Adapter = currentAdapter, Id = "Connection_" + item.ID, Data = dataAsJson });
                        }
                    }
                }
            });
            return JsonUtil.ToJsStr(resources, true);
        }

        /// <summary>
        /// Returns a fixed two-entry list of stylesheet and script references as an escaped JSON
        /// array.
        /// </summary>
        private string GetCdnReferences()
        {
            return JsonUtil.ToJsStr(new List<object>(){
                new {href = "https://static.example/references.css"},
                new {href = "https://static.example/references.js"}
            }, true);
        }

        /// <summary>
        /// Emits its own script block exposing the request's absolute path, escaped for a
        /// single-quoted JavaScript string.
        /// </summary>
        private string getCDNDefinitions()
        {
            return @"
            <script type=""text/javascript"">
                  var cdnPagePath = '" + HttpUtility.JavaScriptStringEncode(Request.Url.AbsolutePath) + @"';
            </script>";
        }

        /// <summary>
        ///   Branding export code. Needed for a scenario where a user
        ///   decides to remove his customization.
        ///   Only once.
        /// </summary>
        private void CheckBrandingExport()
        {
            // The pending export is read from this web property bag key and removed once it has
            // been applied.
            var brandingKey = "BrandingInfo";
            var branding = false;
            if (Context.Items[Constants.BrandingSavedKey] as bool? == true)
            {
                branding = true;
            }
            // The export is applied only when the property exists and no earlier call in this
            // request has set the branding-saved flag.
            if (SPContext.Current.Web.AllProperties.ContainsKey(brandingKey))
            {
                if (!branding)
                {
                    // The flag is set before the elevated work, so even the subsite early return
                    // below marks the request as handled.
                    Context.Items[Constants.BrandingSavedKey] = true;
                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                        using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
                        {
                            // The previous AllowUnsafeUpdates value is kept and restored on both
                            // exit paths.
                            bool state = web.AllowUnsafeUpdates;
                            web.AllowUnsafeUpdates = true;
                            BrandingSettings brandSettings = new BrandingSettings(web);
                            var allProps = web.AllProperties;
                            var jsonBrnd = (String)allProps[brandingKey];
                            // An inheriting subsite logs an error and returns without changing
                            // anything, so its BrandingInfo property stays in place.
                            if (brandSettings.Inherit)
                            {
                                if (SPContext.Current.Site.RootWeb.ID != SPContext.Current.Web.ID)
                                {
                                    //User opened a subsite - the subsite must have inheritance = false
                                    // this state should never occur 
                                    Log.WriteErrorMessage("User opened a subsite - the subsite must have inheritance = false");
                                    web.AllowUnsafeUpdates = state;
                                    return;
                                }
                            }
                            //save to allsettings 

                            brandSettings.BrandingConfig = jsonBrnd;
                            // The exported JSON becomes the branding config and customization is
                            // switched off before the property is removed and the web is updated.
                            brandSettings.CustomizationEnabled = false;

                            // but now you should free up space and delete the export information that was saved
                            allProps.Remove(brandingKey);
                            web.Update();

                            web.AllowUnsafeUpdates = state;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Starts from the stored branding config, or an empty object. When customization is on for
        /// a non-inheriting web with current customization info, it adds a theme entry describing
        /// the customization and whether the current user authored it. The "$type" marker is added
        /// unless the current user is the author.
        /// </summary>
        private JsonObject HandleSavingBranding(ReadOnlyBrandingSettings readOnlyBrandingSettings,
            bool customizationEnabled,
             out bool currentUserIsAuthor,
              out bool inheritAndImSubsite)
        {
            currentUserIsAuthor = false;
            var brandingSettings = new BrandingSettings();
            // A web counts as an inheriting subsite when Inherit is set and its ID differs from
            // the root web's ID; such webs get no theme entry.
            inheritAndImSubsite = brandingSettings.AsReadOnly.Inherit && SPContext.Current.Site.RootWeb.ID != SPContext.Current.Web.ID;

            var brandingConfig = (readOnlyBrandingSettings.BrandingConfig != null) ? JsonObject.Parse(readOnlyBrandingSettings.BrandingConfig) : new JsonObject();
            if (readOnlyBrandingSettings.CustomizationEnabled)
            {
                if (readOnlyBrandingSettings.CurrentCustomizationInfo != null && !inheritAndImSubsite)
                {
                    // With licensed editing disabled, the entry goes under ThemeCssReadOnly
                    // instead of ThemeCss.
                    var theme = customizationEnabled ? "ThemeCss" : "ThemeCssReadOnly";
                    var currentUser = SPContext.Current.CurrentUserInfo();


                    JsonObject customizator = readOnlyBrandingSettings.CurrentCustomizationInfo.Object("Customizator");
                    if (customizator != null && currentUser != null)
                    {
                        // Authorship is decided by comparing the customizator's Id with the
                        // current user's SystemKey; a missing customizator or user leaves it
                        // false.
                        currentUserIsAuthor = customizator["Id"] == currentUser.SystemKey;
                    }

                    // The theme value is stored as an escaped JSON string inside the config
                    // object, not as a nested object.
                    brandingConfig[theme] = JsonUtil.ToJsStr(new
                    {
                        enabled = true,
                        info = customizator,
                        isCurrentUserTheAuthor = currentUserIsAuthor,
                        values = readOnlyBrandingSettings.CurrentCustomizationInfo["values"],
                    }, true);
                }
            }

            // When the current user is the author, no "$type" is written, so the config returned
            // to the author lacks the type marker.
            if (!currentUserIsAuthor && brandingConfig != null)
            {
                brandingConfig["$type"] = "MiriTia.Foundation.Resources.Branding.Json.ConfigMetaData";
            }
            return brandingConfig;

        }

        /// <summary>
        /// Queues the branding module on the body-load list and sets a flag for this key on
        /// window.brandingData.
        /// </summary>
        private void HandleCurrentUserCustomization( string key)
        {
            string pluginBranding = @"<script>_spBodyOnLoadFunctionNames.push(""MiriTia.Foundation.Resources.Branding.Json.BrandingModule"");window.brandingData=window.brandingData || {};window.brandingData['" + key + @"'] = true;       
            </script> ";

            // This overload does not add script tags, which is why the script string carries its
            // own.
            Page.ClientScript.RegisterStartupScript(GetType(), key, pluginBranding);
        }

        /// <summary>
        /// One ribbon connection entry (display name, adapter, id and optional data dictionary),
        /// serialized into the ribbonServicesJson array.
        /// </summary>
        class ScriptResource
        {
            private string _name, _adapter, _id;
            private Dictionary<string, object> _data;
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }
            public string Adapter
            {
                get
                {
                    return _adapter;
                }
                set
                {
                    _adapter = value;
                }
            }
            public string Id
            {
                get
                {
                    return _id;
                }
                set
                {
                    _id = value;
                }
            }
            public Dictionary<string, object> Data
            {
                get
                {
                    return _data;
                }
                set
                {
                    _data = value;
                }
            }
        }

        /// <summary>
        /// License state exposed to the page; fields not set by GetCurrentLicenseInfo keep their
        /// defaults (null dates, zero user count, null contact id).
        /// </summary>
        class LicenseInfo
        {
            private bool _replaceEnabled, _editingEnabled, _deleteActionEnabled, _expired, _userNotAllowed;
            private string _editingDisabledDescription, _hubSpotContactId;
            private DateTime? _expirationDate, _onDemandExpirationDate;
            private int _licenseType, _numOfUsers;

            public bool ReplaceEnabled
            {
                get
                {
                    return _replaceEnabled;
                }
                set
                {
                    _replaceEnabled = value;
                }
            }
            public bool EditingEnabled
            {
                get
                {
                    return _editingEnabled;
                }
                set
                {
                    _editingEnabled = value;
                }
            }
            public string EditingDisabledDescription
            {
                get
                {
                    return _editingDisabledDescription;
                }
                set
                {
                    _editingDisabledDescription = value;
                }
            }
            public DateTime? ExpirationDate
            {
                get
                {
                    return _expirationDate;
                }
                set
                {
                    _expirationDate = value;
                }
            }
            public DateTime? OnDemandExpirationDate
            {
                get
                {
                    return _onDemandExpirationDate;
                }
                set
                {
                    _onDemandExpirationDate = value;
                }
            }
            public bool DeleteActionEnabled
            {
                get
                {
                    return _deleteActionEnabled;
                }
                set
                {
                    _deleteActionEnabled = value;
                }
            }
            public bool Expired
            {
                get
                {
                    return _expired;
                }
                set
                {
                    _expired = value;
                }
            }
            public int LicenseType
            {
                get
                {
                    return _licenseType;
                }
                set
                {
                    _licenseType = value;
                }
            }
            public int NumOfUsers
            {
                get
                {
                    return _numOfUsers;
                }
                set
                {
                    _numOfUsers = value;
                }
            }
            public bool UserNotAllowed
            {
                get { return _userNotAllowed; }
                set { _userNotAllowed = value; }
            }
            public string HubSpotContactId
            {
                get { return _hubSpotContactId; }
                set { _hubSpotContactId = value; }
            }
        }

        /// <summary>
        /// Loads the stored license and maps it to a LicenseInfo. An invalid license disables
        /// editing and carries a reason text. A valid license may limit editing by user count and
        /// sets the on-demand or evaluation expiry.
        /// </summary>
        private LicenseInfo GetCurrentLicenseInfo()
        {
            // These defaults are what callers receive when loading the license throws before any
            // field is changed.
            LicenseInfo li = new LicenseInfo
            {
                ReplaceEnabled = false,
                EditingEnabled = true,
                EditingDisabledDescription = string.Empty,
                ExpirationDate = null,
                DeleteActionEnabled = true,
                Expired = false,
                LicenseType = 0,
                UserNotAllowed = false
            };

            SPCryptoLicense _license = null;
            // Any exception is swallowed, and the LicenseInfo is returned with whatever fields
            // were set before the failure.
            try
            {
                var settings = new LicenseSettings();
                _license = settings.LoadLicense(MiriTiaMetaDataKeys.CryptoKey);
                var evaluation = LicenseSettings.IsEvaluation(_license);
                var onDemand = LicenseSettings.IsOnDemand(_license);
                var noLicense = LicenseSettings.NoLicense(_license);
                var valid = _license.Status2 == LicenseStatus.Valid;

                const int ldNoLicenseInstalled = 0;
                const int ldEvaluation = 1;
                const int ldOnDemand = 2;
                const int ldDiscoverOnly = 777;

                // The checks run in order: evaluation gives 1, then on-demand gives 2, then no
                // license or an invalid status gives 0, otherwise 777; an invalid evaluation
                // license therefore still reports 1.
                li.LicenseType = evaluation ? ldEvaluation : onDemand ? ldOnDemand : noLicense || !valid ? ldNoLicenseInstalled : ldDiscoverOnly;
                li.HubSpotContactId = LicenseSettings.HsContactId(_license);

                // Any non-valid status disables editing and marks the license expired.
                if (!valid)
                {
                    li.EditingEnabled = false;
                    li.Expired = true;
                    li.EditingDisabledDescription = Constants.ResourceFileDefinitions.LicenseDisabledPart;

                    // The reason text takes the first matching kind (on-demand, then evaluation,
                    // then no license); any other invalid license keeps LicenseDisabledPart.
                    if (onDemand)
                    {
                        li.ReplaceEnabled = true;
                        li.EditingDisabledDescription = Constants.ResourceFileDefinitions.ReplaceDisabled;
                    }
                    else if (evaluation)
                    {
                        li.ReplaceEnabled = false;
                        li.EditingDisabledDescription = Constants.ResourceFileDefinitions.EvalExpired;
                    }
                    else if (noLicense)
                    {
                        li.ReplaceEnabled = false;
                        li.EditingDisabledDescription = Constants.ResourceFileDefinitions.NoLicenseInstalled;
                    }

                    // Without an expiry date on the license, the date is set to one day before
                    // now, so it is always in the past.
                    if (_license.HasDateExpires)
                    {
                        li.ExpirationDate = _license.DateExpires;
                    }
                    else
                    {
                        li.ExpirationDate = DateTime.Now.AddDays(-1);
                    }
                }
                else
                {
                    // Replacing is allowed for every valid license.
                    li.ReplaceEnabled = true;
                    int userCount = LicenseSettings.GetNumberOfUsers(_license);
                    if (!LicenseSettings.IsEvaluation(_license))
                    {
                        // When userCount is above zero, editing and delete follow IsSpUser and
                        // UserNotAllowed is its opposite; the user-count reason text is set
                        // whether or not the check passes.
                        if (userCount > 0)
                        {
                            li.EditingDisabledDescription = Constants.ResourceFileDefinitions.ExceedsLicUserCnt;
                            var isSpUser = LicenseSettings.IsSpUser(userCount);
                            li.DeleteActionEnabled = li.EditingEnabled = isSpUser;
                            li.UserNotAllowed = !isSpUser;
                        }

                        li.NumOfUsers = userCount;

                        if (onDemand)
                        {
                            // The on-demand expiry is counted from now by the license's remaining
                            // usage days; 30 remaining days gives now plus 30 days.
                            li.OnDemandExpirationDate = (DateTime?)DateTime.Now.AddDays(_license.RemainingUsageDays);
                        }
                    }
                    else
                    {
                        // A valid evaluation license gets its expiry the same way, but in
                        // ExpirationDate, and its user count is not read into the result.
                        li.ExpirationDate = (DateTime?)DateTime.Now.AddDays(_license.RemainingUsageDays);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The license is disposed on every path once loading has returned an object,
                // including after a swallowed exception.
                if (_license != null)
                {
                    _license.Dispose();
                }
            }
            return li;
        }
    }
}
