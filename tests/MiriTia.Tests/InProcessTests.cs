/*
 * Tests UserCustomActionsService and ListManager in-process, calling them directly against
 * SPContext.Current rather than through the pages. The custom action tests read the current web's
 * UserCustomActions and the root web's MiriTiaVersionFile property; the list tests read the root
 * web's lists. Each test uses names of its own because the site is shared.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using MiriTia.Common.Helpers;
using MiriTia.Foundation.Common.Helpers;
using MiriTia.Foundation.Common.Infrastructure;
using Xunit;

// The SharePoint stand-in keeps one farm and site for the process: tests take turns on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiriTia.Tests
{
    public class UserCustomActionsServiceTests
    {
        private static SPWeb Web { get { return SPContext.Current.Web; } }

        /// <summary>
        /// A button added for a name is found by the title MiriTia_VersionFile_ plus that name; the
        /// list lets a test assert how many exist.
        /// </summary>
        private static List<SPUserCustomAction> Actions(string name)
        {
            return Web.UserCustomActions.Where(a => a.Title == "MiriTia_VersionFile_" + name).ToList();
        }

        [Fact]
        public void AddCustomAction_ReplacesSameNamedButton_InTheActionsGroupsLargeAlias()
        {
            // Adding the same name twice must leave one action, in the list view ribbon, whose
            // command UI carries the name in its Id and the o1 template alias.
            var service = new UserCustomActionsService();
            service.AddCustomAction("alias one");
            service.AddCustomAction("alias one");

            var action = Assert.Single(Actions("alias one"));
            Assert.Equal("CommandUI.Ribbon.ListView", action.Location);
            Assert.Contains("Id=\"MiriTia_alias one_ID\"", action.CommandUIExtension);
            Assert.Contains("TemplateAlias=\"o1\"", action.CommandUIExtension);
        }

        [Fact]
        public void RemoveAction_DropsOnlyThatButton_AndIsActionExistFollows()
        {
            var service = new UserCustomActionsService();
            service.AddCustomAction("keep me");
            service.AddCustomAction("drop me");
            // Read after both adds, so the later assertion counts only what the two removals
            // change.
            var version = int.Parse(SPContext.Current.Site.RootWeb.Properties["MiriTiaVersionFile"]);

            // The second removal names a button never added and must not throw; the version rising
            // by exactly one means only the real removal bumped it.
            service.RemoveAction("drop me");
            service.RemoveAction("never added");

            Assert.False(service.IsActionExist("drop me"));
            Assert.True(service.IsActionExist("keep me"));
            Assert.Equal((version + 1).ToString(), SPContext.Current.Site.RootWeb.Properties["MiriTiaVersionFile"]);
        }
    }

    public class ListManagerTests
    {
        [Fact]
        public void CreateAndGetList_CreatesOneHiddenListInTheRootWeb()
        {
            // A second call with the same name must return the very same list object rather than
            // create another.
            var list = ListManager.createAndGetList("ListManagerHidden");

            Assert.Same(list, ListManager.createAndGetList("ListManagerHidden"));
            Assert.True(list.Hidden);
            Assert.False(list.OnQuickLaunch);
            Assert.Same(list, SPContext.Current.Site.RootWeb.Lists.TryGetList("ListManagerHidden"));
        }

        [Fact]
        public void EnsureListFields_AddsMissingFieldsOnce()
        {
            var list = ListManager.createAndGetList("ListManagerFields");
            var fields = new List<Constants.ListField> { new Constants.ListField("Extra", SPFieldType.Text, false) };

            // The second call repeats the connection fields plus Extra, so only Extra is missing;
            // ConnectionData must stay a Note field and Extra must be added.
            ListManager.EnsureListFields(list, Constants.Lists.ConnectionsFields);
            ListManager.EnsureListFields(list, Constants.Lists.ConnectionsFields.Concat(fields).ToList());

            Assert.Equal(SPFieldType.Note, list.Fields[Constants.Fields.ConnectionData].Type);
            Assert.True(list.Fields.ContainsField("Extra"));
        }
    }
}
