/*
 * Lets a user force a cache refresh. The text box value is parsed as an unsigned 64-bit nonce and
 * stored as a JSON string in the current web's caching settings, and the result label reports
 * success or failure.
 */
using System;
using System.Web.UI.HtmlControls;
using MiriTia.Common.Helpers;
using Microsoft.SharePoint;
using MiriTia.Common.Controls;
using ServiceStack.Text;
using MiriTia.Foundation.Common.Helpers;

namespace MiriTia.Foundation.Common.Controls
{
    public class PerformancePage : UserControlBase
    {
        private HtmlAnchor btnClearCache;
        private System.Web.UI.WebControls.TextBox txtBoxClearCacheDateStamp;
        private System.Web.UI.WebControls.Label lblResult;

        public PerformancePage()
        {
        }

        protected override void WireControls(System.Web.UI.Control userControl)
        {
            btnClearCache = (HtmlAnchor)userControl.FindControl("btnClearCache");
            txtBoxClearCacheDateStamp = (System.Web.UI.WebControls.TextBox)userControl.FindControl("txtBoxClearCacheDateStamp");
            lblResult = (System.Web.UI.WebControls.Label)userControl.FindControl("lblResult");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Items[Constants.AssetsRequiredKey] = true;
            // The handler is attached on every load so the postback click fires; the label is
            // cleared first, and the handler, which runs afterwards, sets the message.
            btnClearCache.ServerClick += btnClearCache_Click;
            lblResult.Text = "";
        }

        protected void btnClearCache_Click(object sender, EventArgs e)
        {
            ulong nonce;
            // Accepts only digits within ulong range; for example, "12345" is stored as "12345".
            // Empty text, a minus sign, or a value above 18446744073709551615 takes the error
            // branch and leaves the settings untouched.
            if (UInt64.TryParse(txtBoxClearCacheDateStamp.Text, out nonce))
            {
                var settings = new BrandingSettings(SPContext.Current.Web);
                var cacheSettings = settings.CachingSettings;
                // A missing caching object is replaced by an empty one; when one exists, its other
                // keys are kept and only ForceRefreshNonce changes.
                if (cacheSettings == null)
                    cacheSettings = new JsonObject();
                cacheSettings[Constants.ForceRefreshNonce] = JsonUtil.ToStr(nonce, camelCaseNames: false);
                settings.CachingSettings = cacheSettings;
                lblResult.Text = "Your cache has been cleared";
            }
            else
            {
                lblResult.Text = "An error occured while trying to clear your cache";
            }
        }
    }
}
