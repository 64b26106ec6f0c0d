/*
 * Keeps six settings of one SharePoint web as strings in its AllProperties table: two flags, one
 * raw text and three JSON objects. Getters read the table on each call, so they reflect its
 * current content, and the JSON ones return a newly parsed object each time. Setters serialize the
 * value and then call the web's Update, so assigning several properties saves the web once per
 * assignment. A null object removes its key, and a missing or empty key reads back as null, or
 * false for the flags. AsReadOnly copies all six through the getters into a
 * ReadOnlyBrandingSettings snapshot.
 */
using Microsoft.SharePoint;
using MiriTia.Foundation.Common.Helpers;
using ServiceStack.Text;

namespace MiriTia.Common.Helpers
{
    /// <summary>
    /// Branding, caching and integration settings of one web, kept as JSON text in its property
    /// bag. Each setter writes at once.
    /// </summary>
    public class BrandingSettings
    {
        private const string InheritKey = "MiriTiaBrandingInherit";
        private const string CustomizationEnabledKey = "MiriTiaCustomizationEnabled";
        private const string CurrentCustomizationInfoKey = "MiriTiaCurrentCustomizationInfo";
        private const string BrandingConfigKey = "MiriTiaBrandingConfig";
        private const string CachingSettingsKey = "MiriTiaCachingSettings";
        private const string IntegrationsSettingsKey = "MiriTiaIntegrationsSettings";

        private readonly SPWeb _web;

        public BrandingSettings() : this(SPContext.Current.Web)
        {
        }

        public BrandingSettings(SPWeb web)
        {
            _web = web;
        }

        public bool Inherit
        {
            // Only the exact lowercase text "true" reads as true; a missing key, other casing or
            // any other text reads false.
            get { return GetValue(InheritKey) == "true"; }
            set { SetValue(InheritKey, JsonUtil.ToStr(value)); }
        }

        public bool CustomizationEnabled
        {
            get { return GetValue(CustomizationEnabledKey) == "true"; }
            set { SetValue(CustomizationEnabledKey, JsonUtil.ToStr(value)); }
        }

        public JsonObject CurrentCustomizationInfo
        {
            get { return GetObject(CurrentCustomizationInfoKey); }
            set { SetObject(CurrentCustomizationInfoKey, value); }
        }

        public string BrandingConfig
        {
            get { return GetValue(BrandingConfigKey); }
            set { SetValue(BrandingConfigKey, value); }
        }

        public JsonObject CachingSettings
        {
            get { return GetObject(CachingSettingsKey); }
            set { SetObject(CachingSettingsKey, value); }
        }

        public JsonObject IntegrationsSettings
        {
            get { return GetObject(IntegrationsSettingsKey); }
            set { SetObject(IntegrationsSettingsKey, value); }
        }

        public ReadOnlyBrandingSettings AsReadOnly
        {
            get
            {
                // Each getter runs once here, so the three JSON entries are parsed afresh, and
                // later changes to the web do not reach this snapshot.
                return new ReadOnlyBrandingSettings
                {
                    Inherit = Inherit,
                    CustomizationEnabled = CustomizationEnabled,
                    CurrentCustomizationInfo = CurrentCustomizationInfo,
                    BrandingConfig = BrandingConfig,
                    CachingSettings = CachingSettings,
                    IntegrationsSettings = IntegrationsSettings
                };
            }
        }

        private string GetValue(string key)
        {
            return _web.AllProperties[key] as string;
        }

        private JsonObject GetObject(string key)
        {
            var json = GetValue(key);
            // GetValue gives null both for a missing key and for a value that is not a string, so
            // those cases and an empty string all return null without parsing.
            return string.IsNullOrEmpty(json) ? null : JsonObject.Parse(json);
        }

        private void SetObject(string key, JsonObject value)
        {
            SetValue(key, value == null ? null : JsonUtil.ToStr(value));
        }

        private void SetValue(string key, string value)
        {
            // Null removes the key rather than storing an empty value, so a later get sees it as
            // missing; either branch ends in _web.Update, which saves the table.
            if (value == null)
                _web.AllProperties.Remove(key);
            else
                _web.AllProperties[key] = value;
            _web.Update();
        }
    }
}
