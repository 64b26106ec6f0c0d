/*
 * User control adding no behavior; its WireControls override leaves the given control untouched.
 */
using System.Web.UI;

namespace MiriTia.Foundation.Common.Controls {
  public class DashboardFooter : MiriTia.Common.Controls.UserControlBase {
    public DashboardFooter() {
    }

    protected override void WireControls(Control userControl) {
    }

  }
}
