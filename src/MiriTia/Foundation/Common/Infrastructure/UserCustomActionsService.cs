using System;
using System.Web;
using Microsoft.SharePoint;

namespace MiriTia.Foundation.Common.Infrastructure
{
    /// <summary>
    /// UserCustomActionsService Added to ListActions Group on ListOptionsMenu to show source code of list/page
    /// </summary>
    public class UserCustomActionsService
    {
        /// <summary>
        /// Format for the custom action title; {0} is the action name, so one web holds at most one
        /// action per name.
        /// </summary>
        private string _actionTitleFormat = "MiriTia_VersionFile_{0}";

        public UserCustomActionsService()
        {
        }

        /// <summary>
        /// Check if user custom action by name exist within the web's user custom actions.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsActionExist(string name)
        {
            // Depends on SPContext.Current, so this only works inside a SharePoint request.
            SPWeb currentWeb = SPContext.Current.Web;

            bool isActionExist = false;
            foreach (var action in currentWeb.UserCustomActions)
            {
                // Titles are matched after the same formatting AddCustomAction applies, so the
                // plain name is what callers pass.
                if (action.Title == GetActionTitle(name))
                {
                    isActionExist = true;
                    break;
                }
            }

            return isActionExist;
        }

        /// <summary>
        /// Remove custom action by name
        /// </summary>
        /// <param name="name"></param>
        public void RemoveAction(string name)
        {
            SPWeb currentWeb = SPContext.Current.Web;

            foreach (var action in currentWeb.UserCustomActions)
            {
                // Only the first matching action is deleted; the loop stops after it, since
                // deleting changes the collection being enumerated.
                if (action.Title == GetActionTitle(name))
                {
                    action.Delete();
                    currentWeb.Update();
                    // The counter is only bumped when something was actually removed.
                    UpdateRootWebVersion();
                    break;
                }
            }
        }

        /// <summary>
        /// Add custom action
        /// </summary>
        /// <param name="name"></param>
        public void AddCustomAction(string name)
        {
            SPWeb currentWeb = SPContext.Current.Web;

            // Removing first keeps a single action per name, so repeated calls replace the action
            // rather than stacking buttons.
            RemoveAction(name);

            SPUserCustomAction action = currentWeb.UserCustomActions.Add();

            action.Title = GetActionTitle(name);
            action.Location = "CommandUI.Ribbon.ListView";
            action.Sequence = 85;
            // {0} names the button id, command and label, so names must be valid inside XML
            // attributes and command ids; "o1" is the large-button alias of the Actions group's
            // layout template.
            action.CommandUIExtension = string.Format("<CommandUIExtension><CommandUIDefinitions><CommandUIDefinition Location=\"Ribbon.Library.Actions.Controls._children\"><Button Id=\"MiriTia_{0}_ID\" Alt=\"MiriTia Action\" Sequence=\"19\" Command=\"spCommandSource_{0}\" LabelText=\"MiriTia {0}\" TemplateAlias=\"o1\" Image32by32=\"/_layouts/Images/MiriTia/MiriTiaIcon32.png\" Image16by16=\"/_layouts/Images/MiriTia/MiriTiaIcon16.png\"/></CommandUIDefinition></CommandUIDefinitions><CommandUIHandlers><CommandUIHandler Command=\"spCommandSource_{0}\" CommandAction=\"javascript:spLoadSourceView();\"/></CommandUIHandlers></CommandUIExtension>", name);

            action.Update();

            currentWeb.Update();

            // Bumped on every add, including when an existing action was just replaced, so one
            // call can raise the counter by two.
            UpdateRootWebVersion();
        }

        private string GetActionTitle(string name)
        {
            return string.Format(_actionTitleFormat, name);
        }

        private void UpdateRootWebVersion()
        {
            string key = "MiriTiaVersionFile";

            // The counter lives on the site root web, so adds and removes in any subsite share one
            // value.
            string strcounter = SPContext.Current.Site.RootWeb.Properties[key];

            if (strcounter == null)
            {
                strcounter = "0";
            }
            // A missing property counts as 0; a non-numeric stored value makes int.Parse throw.
            int counter = int.Parse(strcounter);

            counter++;
            SPContext.Current.Site.RootWeb.Properties[key] = counter.ToString();

            // Both the property bag and the web are updated so the new value is persisted.
            SPContext.Current.Site.RootWeb.Properties.Update();
            SPContext.Current.Site.RootWeb.Update();
        }
    }
}
