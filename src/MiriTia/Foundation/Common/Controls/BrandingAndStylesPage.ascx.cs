/*
 * Code-behind for a user control that lets a site owner choose whether the current web inherits
 * branding settings, and start a customization session. Page_Load attaches the button handlers and
 * hides both notices; ASP.NET then runs the click handlers. Those handlers check ManageWeb
 * permission, write through a BrandingSettings object for the current web, and resync the checkbox
 * through SetUseOfSettingsValue. OnPreRender runs last and can still show the success notice. The
 * root web never offers the inherit option.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MiriTia.Common.Helpers;
using Microsoft.SharePoint;
using MiriTia.Common.Controls;
using ServiceStack.Text;
using MiriTia.Foundation.Common.Helpers;
using MiriTia.Foundation.Common.Helpers.Extensions;

namespace MiriTia.Foundation.Common.Controls
{
    public class BrandingAndStylesPage : UserControlBase
    {
        /// <summary>
        /// These control fields stay null until WireControls fills them from the loaded control,
        /// and every handler relies on that having happened.
        /// </summary>
        private HtmlGenericControl sectionInheritSettings;
        private CheckBox chkBoxInherit;
        private HtmlGenericControl divSuccessNotification;
        private Label lblSuccessNotification;
        private HtmlGenericControl divErrorNotification;
        private Label lblErrorNotification;
        private Label lblUserNotAdmin;
        private Label lblUserNotDesigner;
        private HtmlButton btnSubmit;
        private HtmlAnchor btnCustomize;

        public BrandingAndStylesPage()
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Flags the request in Context.Items under AssetsRequiredKey on every load, postbacks
            // included.
            Context.Items[Constants.AssetsRequiredKey] = true;

            // The checkbox and the designer notice are set only on first load; on postback the
            // checkbox keeps its posted value, which btnSubmit_Click reads.
            if (!IsPostBack)
            {
                SetUseOfSettingsValue();
                bool isDesigner;
                LoadLicenseInfo(false,false,out isDesigner);
                if (!isDesigner)
                {
                    lblUserNotDesigner.Text = "*USER DOES NOT HAVE DESIGNER PERMISSIONS. GO TO INTEGRATIONS.*";
                }
            }

            // Handlers are attached on every load, postbacks included, because the buttons are
            // found at runtime; without this the server click events would reach no handler.
            btnSubmit.ServerClick += btnSubmit_Click;
            btnCustomize.ServerClick += btnCustomize_Click;
            lblUserNotAdmin.Text = "";
            if (!SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                lblUserNotAdmin.Text = "*USER DOES NOT HAVE DESIGNER PERMISSIONS. GO TO INTEGRATIONS.*";
            }
            // Both notices start hidden on every request; the click handlers, which run after
            // Page_Load, and OnPreRender turn one of them back on.
            divSuccessNotification.Visible = false;
            divErrorNotification.Visible = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Shows the success notice whenever Context.Items holds BrandingSavedKey by prerender
            // time, whichever step stored it.
            if (Context.Items.Contains(Constants.BrandingSavedKey))
            {
                divSuccessNotification.Visible = true;
                lblSuccessNotification.Text = "Successfully applied settings.";
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Without ManageWeb, nothing is written: the checkbox is reset from the stored
            // settings, so the posted change is not kept on screen, and an error is shown.
            if (!SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                SetUseOfSettingsValue();
                divErrorNotification.Visible = true;
                lblErrorNotification.Text = "Modifications to the MiriTia Settings are not available to your current user account. Please log in with a SharePoint Admin account and try again.";
                return;
            }

            var settings = new BrandingSettings(SPContext.Current.Web);
            try
            {
                // The Inherit assignment goes through BrandingSettings; an exception from it lands
                // in the catch, and its message is shown instead of the success notice.
                settings.Inherit = chkBoxInherit.Checked;
                // Reloads the checkbox from the stored settings, so on the root web it is forced
                // unchecked again.
                SetUseOfSettingsValue();
                divSuccessNotification.Visible = true;
                lblSuccessNotification.Text = "Successfully applied settings.";
            }
            catch (Exception ex)
            {
                divErrorNotification.Visible = true;
                lblErrorNotification.Text = ex.Message;
            }
        }

        protected void btnCustomize_Click(object sender, EventArgs e)
        {
            // A user without ManageWeb gets no notice here; the page simply renders again.
            if (!SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                return;
            }

            var branding = new BrandingSettings(SPContext.Current.Web);
            try
            {
                // Customization starts only when the web does not inherit; an inheriting web goes
                // straight to the redirect.
                if (!chkBoxInherit.Checked)
                {
                    // If another user already holds an enabled customization, nothing changes;
                    // otherwise customization is enabled and the current time and user are stored
                    // as a JSON object.
                    if (!HandleExistingEditingContext(branding))
                    {
                        branding.CustomizationEnabled = true;
                        branding.CurrentCustomizationInfo = JsonUtil.ToObj(new {DateSaved = DateTime.Now, UserSaved = SPContext.Current.CurrentUserInfo()});
                    }
                }

                SetUseOfSettingsValue();
                // Passing false does not end the response, so no ThreadAbortException reaches the
                // catch, and the rest of the page lifecycle still runs before the redirect is
                // sent.
                Response.Redirect(SPContext.Current.Web.ServerRelativeUrl, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorMessage("Customize Save Failed: " + ex);
                divErrorNotification.Visible = true;
                lblErrorNotification.Text = ex.Message;
            }
        }

        /// <summary>
        /// Syncs the checkbox with the stored read-only Inherit flag; for the root web the inherit
        /// section is hidden and the box is unchecked, whatever is stored.
        /// </summary>
        private void SetUseOfSettingsValue()
        {
            var settings = new BrandingSettings(SPContext.Current.Web);
            chkBoxInherit.Checked = settings.AsReadOnly.Inherit;
            //if this.RootWeb = CurrentWeb, then this is the top level site. It always need its own settings, so remove use of setting panel.
            if (SPContext.Current.Site.RootWeb.ID == SPContext.Current.Web.ID)
            {
                sectionInheritSettings.Style.Add("display", "none");
                chkBoxInherit.Checked = false; //always make sure it is set branding on
            }
        }

        /// <summary>
        /// Returns true only when customization is enabled, saved info exists, it has a UserSaved
        /// entry, and that entry's SystemKey differs from the current user's key. For example,
        /// saved key X with current key Y gives true; matching keys or no saved user give false.
        /// </summary>
        private bool HandleExistingEditingContext(BrandingSettings branding)
        {
            var userNow = SPContext.Current.CurrentUserInfo().SystemKey;

            var savedInfo = branding.CurrentCustomizationInfo;
            if (branding.CustomizationEnabled && savedInfo != null)
            {
                var savedUser = savedInfo.Object("UserSaved");
                if (savedUser != null)
                    return savedUser["SystemKey"] != userNow;
            }

            return false;
        }

        /// <summary>
        /// Called through the base class to bind fields by ID; a missing ID leaves the field null,
        /// and a control of another type throws InvalidCastException at the cast.
        /// </summary>
        protected override void WireControls(System.Web.UI.Control userControl)
        {
            sectionInheritSettings = (HtmlGenericControl)userControl.FindControl("sectionInheritSettings");
            chkBoxInherit = (CheckBox)userControl.FindControl("chkBoxInherit");
            divSuccessNotification = (HtmlGenericControl)userControl.FindControl("divSuccessNotification");
            lblSuccessNotification = (Label)userControl.FindControl("lblSuccessNotification");
            divErrorNotification = (HtmlGenericControl)userControl.FindControl("divErrorNotification");
            lblErrorNotification = (Label)userControl.FindControl("lblErrorNotification");
            lblUserNotAdmin = (Label)userControl.FindControl("lblUserNotAdmin");
            btnSubmit = (HtmlButton)userControl.FindControl("btnSubmit");
            btnCustomize = (HtmlAnchor)userControl.FindControl("btnCustomize");
            lblUserNotDesigner = (Label)userControl.FindControl("lblUserNotDesigner");
        }
    }
}
