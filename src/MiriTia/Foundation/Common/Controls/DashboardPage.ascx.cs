/*
 * Shows the license state on a dashboard. On first load it loads the license through
 * LicenseSettings, classifies it, and writes the status, the evaluation end and the licensed user
 * names into three labels bound by WireControls. Any failure leaves the labels as they were, and a
 * loaded license object is disposed in the finally block.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using MiriTia.Common.Controls;
using LogicNP.CryptoLicensing;
using MiriTia.Common.Helpers;
using MiriTia.Foundation.Common.Helpers;

namespace MiriTia.Foundation.Common.Controls
{
    public class DashboardPage : UserControlBase
    {
        private Label lblStatus;
        private Label lblUntil;
        private Label lblSpUsers;

        public DashboardPage()
        {

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                setStatus();
            }
        }

        private void setStatus()
        {
            SPCryptoLicense licenseObj = null;
            try
            {

                licenseObj = new LicenseSettings().LoadLicense();

                var isEvaluation = LicenseSettings.IsEvaluation(licenseObj);
                var isOnDemand = LicenseSettings.IsOnDemand(licenseObj);
                var isNoLicense = LicenseSettings.NoLicense(licenseObj);

                // A license that is not Valid shows "Invalid License" unless a more specific kind
                // matches, checked in the order evaluation, on-demand, no license. For example, an
                // expired evaluation shows "Evaluation License" and no end date.
                if (licenseObj.Status2 != LicenseStatus.Valid)
                {
                    lblStatus.Text = "Invalid License";
                    if (isEvaluation)
                    {
                        lblStatus.Text = "Evaluation License";
                    }
                    else if (isOnDemand)
                    {
                        lblStatus.Text = "MiriTia On Demand";
                    }
                    else if (isNoLicense)
                    {
                        lblStatus.Text = "No License";
                    }
                }
                else if (!isEvaluation)
                {
                    // For a valid non-evaluation license with userCount above zero, the status
                    // reads "Valid License", blanked when IsSpUser holds, and the first userCount
                    // saved users are joined with ". ". For example, a count of 2 with saved users
                    // a, b and c gives "a. b". A count of zero leaves all labels untouched.
                    var userCount = LicenseSettings.GetNumberOfUsers(licenseObj);
                    if (userCount > 0)
                    {
                        lblStatus.Text = "Valid License";

                        if (LicenseSettings.IsSpUser(userCount))
                        {
                            lblStatus.Text = string.Empty;
                        }

                        lblSpUsers.Text = string.Join(". ", LicenseSettings.GetSavedUsers().Take(userCount).ToArray());
                    }
                }
                else
                {
                    lblStatus.Text = "Evaluation License";
                    // The end date is DateExpires when the license has one, otherwise now plus
                    // RemainingUsageDays, so 10 days left gives today plus 10; JsonUtil.ToStr
                    // makes the label show the JSON form of the date rather than a locale format.
                    lblUntil.Text = JsonUtil.ToStr(licenseObj.HasDateExpires
                        ? licenseObj.DateExpires
                        : DateTime.Now.AddDays(licenseObj.RemainingUsageDays), false);
                }
            }
            catch (Exception)
            {
                // Errors are swallowed, including one caused by a null result from LoadLicense,
                // and the labels keep whatever was set before the failure.
                return;
            }
            finally
            { 
                if (licenseObj != null)
                {
                    licenseObj.Dispose();
                }
            }
        }

        protected override void WireControls(System.Web.UI.Control userControl)
        {
            lblStatus = (Label)userControl.FindControl("lblStatus");
            lblUntil = (Label)userControl.FindControl("lblUntil");
            lblSpUsers = (Label)userControl.FindControl("lblSpUsers");
        }
    }
}
