/*
 * Code-behind for a connections page that flags the request as needing assets. On every load,
 * postbacks included, it makes sure the Connections list exists in the site's root web with all of
 * its configured fields.
 */
using System;
using MiriTia.Common.Helpers;
using MiriTia.Common.Controls;
using MiriTia.Foundation.Common.Helpers;

namespace MiriTia.Foundation.Common.Controls
{
    public class ConnectionsPage : UserControlBase
    {
        public ConnectionsPage()
        {

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Items[Constants.AssetsRequiredKey] = true;
            
            ListManager.EnsureListFields(
                ListManager.createAndGetList(Constants.Lists.Connections),
                Constants.Lists.ConnectionsFields);
        }

        protected override void WireControls(System.Web.UI.Control userControl)
        {
        }
    }
}
