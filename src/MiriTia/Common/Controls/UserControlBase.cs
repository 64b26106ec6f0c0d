using System;
using System.Web.UI;
using LogicNP.CryptoLicensing;
using MiriTia.Common.Helpers;

namespace MiriTia.Common.Controls
{
    /// <summary>
    /// Base of the admin controls: each looks its child controls up by ID in WireControls, which
    /// runs before the Init event so Page_Init already sees them.
    /// </summary>
    public abstract class UserControlBase : UserControl
    {
        protected override void OnInit(EventArgs e)
        {
            WireControls(this);
            base.OnInit(e);
        }

        protected abstract void WireControls(Control userControl);

        /// <summary>
        /// isDesigner is whether the licence lets the current user design: it is valid, and the
        /// user is among the licensed users when a non-evaluation licence counts them. A licence
        /// that fails to load leaves it false. Nothing says what the two flags select; its one
        /// caller passes false for both, and they are unused.
        /// </summary>
        protected void LoadLicenseInfo(bool first, bool second, out bool isDesigner)
        {
            isDesigner = false;
            SPCryptoLicense license = null;
            try
            {
                license = new LicenseSettings().LoadLicense(Foundation.Common.Metadata.MiriTiaMetaDataKeys.CryptoKey);
                if (license.Status2 == LicenseStatus.Valid)
                {
                    int userCount = LicenseSettings.GetNumberOfUsers(license);
                    isDesigner = LicenseSettings.IsEvaluation(license) || userCount <= 0 || LicenseSettings.IsSpUser(userCount);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (license != null)
                {
                    license.Dispose();
                }
            }
        }
    }
}
