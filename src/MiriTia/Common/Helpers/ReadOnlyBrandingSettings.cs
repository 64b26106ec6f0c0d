/*
 * Holds branding, customization, caching and integration settings as a plain data object. Styling
 * values are strings, the switches are booleans, and three sections are ServiceStack JsonObjects.
 * Every property has a public setter, so an instance can be changed after it is built.
 */
using Microsoft.SharePoint;
using ServiceStack.Text;
using System.Web.UI.WebControls;
using System.Net.Http;
using System.Web;
using Licensing;

namespace MiriTia.Common.Helpers
{
    public class ReadOnlyBrandingSettings
    {
        public ReadOnlyBrandingSettings()
        {
        }

        public string CssFile { get; set; }

        public string BrandColor { get; set; }

        public string BorderColor { get; set; }

        public string BorderSize { get; set; }

        public string CornerRadius { get; set; }

        public bool Responsive { get; set; }

        public bool Inherit { get; set; }

        public bool CustomizationEnabled { get; set; }

        public JsonObject CurrentCustomizationInfo { get; set; }

        public string BrandingConfig { get; set; }

        public JsonObject CachingSettings { get; set; }

        public JsonObject IntegrationsSettings { get; set; }
    }
}
