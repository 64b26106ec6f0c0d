/*
 * Creates and extends hidden lists in the site's root web, whatever web the request is on. Both
 * public methods switch on AllowUnsafeUpdates for the root web and then restore its prior value.
 */
using Microsoft.SharePoint;
using System.Collections.Generic;
using MiriTia.Common.Helpers;

namespace MiriTia.Foundation.Common.Helpers
{
    public static class ListManager
    {
        public static SPList createAndGetList(string listName)
        {
            bool allowUnsafeUpdates = SPContext.Current.Site.RootWeb.AllowUnsafeUpdates;
            SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;
            // An existing list with this title is reused, and only a missing one triggers
            // creation, so repeated calls create nothing new.
            SPList listInRoot = SPContext.Current.Site.RootWeb.Lists.TryGetList(listName);
            if (listInRoot == null)
                listInRoot = createSystemListInRootWeb(listName);
            SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = allowUnsafeUpdates;
            return listInRoot;
        }
 
        private static SPList createSystemListInRootWeb(string listName)
        {
            // After Lists.Add the list is fetched again by title, then made hidden and removed
            // from quick launch before a single Update.
            SPContext.Current.Site.RootWeb.Lists.Add(listName, string.Empty, SPListTemplateType.GenericList);
            var list = SPContext.Current.Site.RootWeb.Lists[listName];
            list.Hidden = true;
            list.OnQuickLaunch = false;

            list.Update();
            return list;
        }

        public static void EnsureListFields(SPList list, List<Constants.ListField> fields)
        {
            bool allowUnsafeUpdates = SPContext.Current.Site.RootWeb.AllowUnsafeUpdates;
            SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;
            foreach (var listField in fields)
            {
                // Fields are matched by name only. An existing field with a different type or
                // required flag is left as it is, and a name repeated in the input is added only
                // once.
                if (!list.Fields.ContainsField(listField.fieldName))
                {
                    list.Fields.Add(listField.fieldName, listField.fieldType, listField.required);
                    list.Update();
                }
            }
            SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = allowUnsafeUpdates;
        }
    }
}
