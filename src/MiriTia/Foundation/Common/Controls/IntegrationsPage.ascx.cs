/*
 * Code-behind for an integrations page. WireControls binds a clear-cache link, a date-stamp text
 * box and a result label. Each load flags the request as needing assets and reads the integrations
 * settings from the current web's BrandingSettings.
 */
using System;
using System.Web.UI.HtmlControls;
using MiriTia.Common.Helpers;
using Microsoft.SharePoint;
using MiriTia.Common.Controls;
using ServiceStack.Text;

namespace MiriTia.Foundation.Common.Controls
{
    public class IntegrationsPage : UserControlBase
    {
        private HtmlAnchor btnClearCache;
        private System.Web.UI.WebControls.TextBox txtBoxClearCacheDateStamp;
        private System.Web.UI.WebControls.Label lblResult;

        public IntegrationsPage() { }

        /// <summary>
        /// A found control of another type throws InvalidCastException at the cast, and a missing
        /// ID leaves its field null.
        /// </summary>
        protected override void WireControls(System.Web.UI.Control userControl)
        {
            btnClearCache = (HtmlAnchor)userControl.FindControl("btnClearCache");
            txtBoxClearCacheDateStamp = (System.Web.UI.WebControls.TextBox)userControl.FindControl("txtBoxClearCacheDateStamp");
            lblResult = (System.Web.UI.WebControls.Label)userControl.FindControl("lblResult");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Items[Constants.AssetsRequiredKey] = true;

            var settings = new BrandingSettings(SPContext.Current.Web);
            var integrations = settings.IntegrationsSettings;
        }
    }
}
