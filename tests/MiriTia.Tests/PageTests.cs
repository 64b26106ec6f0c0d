/*
 * Exercises the admin pages end to end over HTTP through Browser: each test GETs a page, posts its
 * form with some fields changed, and reads labels, table rows and redirects from the reply.
 * GeneratorPageTests saves, edits, renames, deletes and validates definitions on Generator.aspx,
 * finding each listed definition by its row; GeneratorImportExportTests round-trips the JSON
 * export through the import upload; AdminPagesTests opens the other admin pages and drives their
 * postback buttons. Definitions persist on the host, so a later GET shows what an earlier post
 * saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MiriTia.Foundation.Common.Helpers;
using Xunit;

namespace MiriTia.Tests
{
    /// <summary>The admin pages, used over HTTP through the example host.</summary>
    public class GeneratorPageTests
    {
        private readonly Browser browser = new Browser();

        /// <summary>
        /// An unchecked ribbon box is posted as null so the field is removed, as a browser leaves
        /// it out; btnSubmit is added by hand because FormFields drops submit inputs.
        /// </summary>
        private WebPage Save(WebPage page, string name, string code, bool showInRibbon = false)
        {
            return browser.Post(page, ("txtBoxMiriTiaName", name), ("txtBoxMiriTiaCode", code),
                ("chbShowInRibbon", showInRibbon ? "on" : null), ("btnSubmit", "Save"));
        }

        /// <summary>The listed row of a definition: group 1 is its item ID.</summary>
        internal static Match Row(WebPage page, string name)
        {
            // A row is a tr whose id ends in _spTableRow, optionally with an index, with its spId
            // captured; it matches only when its _lblName text is exactly the name, and null is
            // returned when none does.
            return Regex.Matches(page.Html, "<tr id=\"[^\"]*_spTableRow(?:_\\d+)?\" spId=\"(\\d+)\">[\\s\\S]*?</tr>").Cast<Match>()
                .FirstOrDefault(m => Regex.IsMatch(m.Value, "_lblName(?:_\\d+)?\">" + name + "<"));
        }

        private static string RowButton(Match row, string button)
        {
            // Returns the full $-separated name of that row's button, so Post uses it verbatim; an
            // empty string when the row has no such button.
            return Regex.Match(row.Value, "name=\"([^\"]*\\$" + button + ")\"").Groups[1].Value;
        }

        [Fact]
        public void AddsDefinitions_AndListsThemSortedByName()
        {
            // Saved with upper case and a double space; the listing is expected to show it as gen
            // zeta, lower case with single spacing.
            var page = Save(browser.Get("/Generator.aspx"), "Gen  Zeta", "<field name='lang'>Language</field>");
            Assert.Equal("MiriTia is saved. Ribbon may take a few seconds to update.", page.Text("lblSuccessNotification"));
            Save(page, "gen alpha", "<b>alpha</b>");

            var listed = browser.Get("/Generator.aspx").Html;
            // InRange from 0 demands that gen alpha is listed at all and comes before gen zeta:
            // alpha at 1200 with zeta at 1500 passes, while a missing alpha at -1 fails.
            Assert.InRange(listed.IndexOf(">gen alpha<"), 0, listed.IndexOf(">gen zeta<"));
        }

        [Fact]
        public void RenameWithShowInRibbon_IsCheckedWhenOpenedAgain()
        {
            var page = Save(browser.Get("/Generator.aspx"), "gen rename me", "code");
            var row = Row(page, "gen rename me");
            // Clicking Edit answers with a redirect to Generator.aspx carrying the row's spId, so
            // the Location is checked and then fetched by hand.
            var edit = browser.Post(page, (RowButton(row, "btnEdit"), "Edit"));
            Assert.Equal("/Generator.aspx?spId=" + row.Groups[1].Value, edit.Location.OriginalString);

            edit = browser.Get(edit.Location.OriginalString);
            Assert.Equal("Edit gen rename me MiriTia", edit.Text("lblAddMiriTiaHeader"));
            Assert.False(edit.IsChecked("chbShowInRibbon"));
            var saved = Save(edit, "gen renamed", "code", showInRibbon: true);
            Assert.Null(Row(saved, "gen rename me"));
            // After renaming, the old name has no row and the new name keeps the same spId, so the
            // edit updates the item in place.
            Assert.Equal(row.Groups[1].Value, Row(saved, "gen renamed").Groups[1].Value);

            // Reloading the edit URL must show the new name in the header and the ribbon box now
            // checked.
            var reopened = browser.Get(edit.Url.PathAndQuery);
            Assert.Equal("Edit gen renamed MiriTia", reopened.Text("lblAddMiriTiaHeader"));
            Assert.True(reopened.IsChecked("chbShowInRibbon"));
        }

        [Fact]
        public void DeletesADefinition()
        {
            var page = Save(browser.Get("/Generator.aspx"), "gen delete me", "code", showInRibbon: true);

            page = browser.Post(page, (RowButton(Row(page, "gen delete me"), "btnDelete"), "Delete"));

            // Checked both in the Delete postback's reply and in a fresh GET.
            Assert.Null(Row(page, "gen delete me"));
            Assert.Null(Row(browser.Get("/Generator.aspx"), "gen delete me"));
        }

        [Fact]
        public void RejectsEmptyInvalidAndTakenNames()
        {
            var page = Save(browser.Get("/Generator.aspx"), "gen taken", "code");

            // All three posts start from the same page: empty code fails the required check, a #
            // makes the name invalid, and Gen Taken clashes with gen taken despite the different
            // case.
            Assert.Equal("Please fill in all required fields.", Save(page, "gen no code", "").Text("lblErrorNotification"));
            Assert.Equal("MiriTia's name is invalid.", Save(page, "gen#bad", "code").Text("lblErrorNotification"));
            Assert.Equal("MiriTia with the same name exist.", Save(page, "Gen Taken", "other").Text("lblErrorNotification"));
        }
    }

    public class GeneratorImportExportTests
    {
        private readonly Browser browser = new Browser();

        [Fact]
        public void Export_ThenImport_AddsNewAndReplacesExistingCodes()
        {
            var page = browser.Post(browser.Get("/Generator.aspx"), ("txtBoxMiriTiaName", "gen export me"), ("txtBoxMiriTiaCode", "old code"), ("btnSubmit", "Save"));

            // The Export reply body is the JSON itself, a map from definition name to code.
            var exported = browser.Post(page, ("btnExport", "Export")).Html;
            Assert.Equal("old code", JsonUtil.FromStr<Dictionary<string, string>>(exported)["gen export me"]);

            // Changing the code and inserting a new pair right after the opening brace gives a
            // file with one existing and one new name.
            var file = exported.Replace("old code", "new code").Replace("{", "{\"gen imported\":\"imported code\",");
            var imported = browser.Upload(page, "fileSettings", file, ("btnImport", "Import"));
            Assert.Contains("MiriTias imported.", imported.Html);
            // The existing row must show the replaced code and the new name must get a row of its
            // own.
            Assert.Contains(">new code<", GeneratorPageTests.Row(imported, "gen export me").Value);
            Assert.Contains(">imported code<", GeneratorPageTests.Row(imported, "gen imported").Value);
        }

        [Fact]
        public void Import_ReportsAnInvalidName_AndAMissingFile()
        {
            var page = browser.Get("/Generator.aspx");

            // One invalid name reports an error, yet the valid entry in the same file is still
            // added.
            var imported = browser.Upload(page, "fileSettings", "{\"gen#bad\":\"x\",\"gen valid import\":\"y\"}", ("btnImport", "Import"));
            Assert.Equal("Error importing some of the MiriTias. Make sure you have correct MiriTia name and definition.", imported.Text("lblImportErrorNotification"));
            Assert.NotNull(GeneratorPageTests.Row(imported, "gen valid import"));

            // Posting with no file part gives the missing-file message.
            Assert.Equal("Please choose a settings file to import.",
                browser.Upload(page, "fileSettings", null, ("btnImport", "Import")).Text("lblImportErrorNotification"));
        }
    }

    public class AdminPagesTests
    {
        private readonly Browser browser = new Browser();

        [Theory]
        [InlineData("/Connections.aspx", "<h1>Connections</h1>")]
        [InlineData("/Integrations.aspx", "<h1>Integrations</h1>")]
        [InlineData("/Licensing.aspx", "<h1>Licensing</h1>")]
        [InlineData("/", "<h1>Dashboard</h1>")]
        public void Opens(string path, string heading)
        {
            var page = browser.Get(path);

            Assert.Equal(HttpStatusCode.OK, page.Status);
            Assert.Contains(heading, page.Html);
        }

        [Fact]
        public void BrandingAndStyles_SubmitSaves_AndCustomizeRedirectsToTheWeb()
        {
            var page = browser.Get("/BrandingAndStyles.aspx");
            Assert.Equal("*USER DOES NOT HAVE DESIGNER PERMISSIONS. GO TO INTEGRATIONS.*", page.Text("lblUserNotDesigner"));

            // These buttons post through __doPostBack, so the click is sent as __EVENTTARGET,
            // posted verbatim because it starts with __, rather than as a button field.
            var submitted = browser.Post(page, ("__EVENTTARGET", page.PostBackTarget("btnSubmit")));
            Assert.Equal("Successfully applied settings.", submitted.Text("lblSuccessNotification"));

            // Posts again from the same fetched page; Customize answers with a 302 to the site
            // root.
            var customized = browser.Post(page, ("__EVENTTARGET", page.PostBackTarget("btnCustomize")));
            Assert.Equal(HttpStatusCode.Found, customized.Status);
            Assert.Equal("/", customized.Location.OriginalString);
        }

        [Fact]
        public void Performance_StoresANumericNonce_AndRejectsAnythingElse()
        {
            var page = browser.Get("/Performance.aspx");
            var target = page.PostBackTarget("btnClearCache");

            // The cache stamp must be numeric: 42 is accepted, while abc reports the error.
            Assert.Equal("Your cache has been cleared",
                browser.Post(page, ("txtBoxClearCacheDateStamp", "42"), ("__EVENTTARGET", target)).Text("lblResult"));
            Assert.Equal("An error occured while trying to clear your cache",
                browser.Post(page, ("txtBoxClearCacheDateStamp", "abc"), ("__EVENTTARGET", target)).Text("lblResult"));
        }

        [Fact]
        public void DirectionClasses_FollowTheDirectionQuery()
        {
            // The Direction query sets rtl; without it the page falls back to ltr.
            Assert.Contains("class=\"miritia-admin direction-rtl", browser.Get("/Dashboard.aspx?Direction=rtl").Html);
            Assert.Contains("class=\"miritia-admin direction-ltr", browser.Get("/Dashboard.aspx").Html);
        }
    }
}
