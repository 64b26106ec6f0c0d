using MiriTia.Common.Controls;
using ServiceStack;
using MiriTia.Common.Helpers;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using MiriTia.Foundation.Common.Infrastructure;
using MiriTia.Foundation.Common.Helpers;
using System.Web.UI;
using MiriTia.Common.Infrastructure;
using MiriTia.Common.Helpers.Extensions;


namespace MiriTia.Foundation.Common.Controls
{
    public class GeneratorPage : UserControlBase
    {
        #region Fields

        //controls
        private Repeater rptMiriTias;
        private Label lblAddMiriTiaHeader;
        private System.Web.UI.HtmlControls.HtmlGenericControl divSuccessNotification;
        private Label lblSuccessNotification;
        private System.Web.UI.HtmlControls.HtmlGenericControl divErrorNotification;
        private Label lblErrorNotification;
        private System.Web.UI.HtmlControls.HtmlGenericControl divOverrideNotification;
        private Label lblOverrideNotification;
        private TextBox txtBoxMiriTiaName;
        private TextBox txtBoxMiriTiaCode;
        private DropDownList ddlMiriTiaType;
        private CheckBox chbShowInRibbon;
        private Button btnSubmit;
        private Button btnExport;
        private Button btnImport;
        private FileUpload fileSettings;
        private HyperLink lnkCancel;
        private System.Web.UI.HtmlControls.HtmlGenericControl divImportNotifications;
        private System.Web.UI.HtmlControls.HtmlGenericControl divImportSuccessNotification;
        private System.Web.UI.HtmlControls.HtmlGenericControl divImportErrorNotification;
        private System.Web.UI.HtmlControls.HtmlGenericControl divImportInfoNotification;
        private Label lblImportErrorNotification;
        private Label lblImportInfoNotification;

        //constants
        string AddMiriTiaTextHeader = "Add MiriTia";
        string qsMiriTiaId = "spId";
        string miriTiaId = "miriTiaId";

        //private vars
        private int miriTiaIdValue
        {
            get {
                // When nothing was stored, 0 is returned, which callers treat as add mode.
                if (this.ViewState[miriTiaId] != null)
                    return ((int)this.ViewState[miriTiaId]);
                return 0;
            }
            set {
                this.ViewState[miriTiaId] = value;
            }
        }

        //hidden list
        SPList _spListDefinition;

        //list of Generator

        SPList spListDefinition
        {
            get
            {
                // The list is cached only per control instance, so each request resolves it, and
                // checks its fields, once.
                if (_spListDefinition != null)
                    return _spListDefinition;
                //Create the list if not exist
                var IsAllowUnsafeUpdates = SPContext.Current.Site.RootWeb.AllowUnsafeUpdates;
                // Unsafe updates are needed because the list and its fields may be created during
                // a GET request. The previous value is saved above and restored below, so the root
                // web ends up as it was. An exception between the two lines would skip the
                // restore.
                SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;

                _spListDefinition = SPContext.Current.Site.RootWeb.Lists.TryGetList(Constants.Lists.UserDefinedMiriTias);
                if(_spListDefinition == null)
                {
                    _spListDefinition = CreateList(Constants.Lists.UserDefinedMiriTias);
                }
                // This runs on the first access of each control instance, even when the list
                // already exists. It adds any missing fields and drops the MiriTiaIsActive field,
                // so older lists are brought into the current shape.
                CreateItemTypeFields(_spListDefinition);

                SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = IsAllowUnsafeUpdates;

                return _spListDefinition;
            }
        }


        private string WebURL
        {
            get
            {
                return GetRedirectUrl(SPContext.Current.Web.ServerRelativeUrl, Request.Url.LocalPath);
            }
        }



        #endregion

        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Items[Constants.AssetsRequiredKey] = true;
            // All notification areas start hidden on every request, so a message shows only for
            // the action that set it during this postback.
            SetGeneratorMsg();

            //Prepare to show the MiriTia definitions list and Add/Edit MiriTia page, if exist
            if (!IsPostBack)
            {
                LoadMiriTiaList();

                if (Request.QueryString[qsMiriTiaId] != null)
                {
                    // int.Parse throws on a non-numeric or missing-digit spId value; an ID with no
                    // matching item fails later in GetItemById.
                    miriTiaIdValue = int.Parse(Request.QueryString[qsMiriTiaId]);
                    SetPageAndFormType();
                }

                // LocalPath carries no query string, so both links lead back to the page without
                // spId, which means add mode.
                lnkCancel.NavigateUrl = btnSubmit.PostBackUrl = WebURL;
            }

        }

        /// <summary>
        /// Add / Update MiriTia Definition.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Lowercases the name and collapses runs of spaces to one, for example "My   Snip"
            // becomes "my snip". Tabs and single leading or trailing spaces are kept and later
            // fail or pass the character check as they stand.
            var miriTiaName = GetValidMiriTiaName(txtBoxMiriTiaName.Text);

            if (string.IsNullOrEmpty(miriTiaName) || string.IsNullOrEmpty(txtBoxMiriTiaCode.Text))
            {
                ShowErrorMessage("Please fill in all required fields.");
                return;
            }
            if(!IsMiriTiaNameValid(miriTiaName))
            {
                ShowErrorMessage("MiriTia's name is invalid.");
                return;
            }

            //Checking for duplication of MiriTia Name
            if (spListDefinition.Items.Cast<SPListItem>().Count(c => c.Title == miriTiaName && c.ID != miriTiaIdValue) > 0)
            {
                // Names are already lowercased at this point, so the title comparison is
                // effectively case-insensitive for titles saved here. The current item's ID is
                // excluded, so saving an item under its own name is not a duplicate.
                ShowErrorMessage("MiriTia with the same name exist.");
                return;
            }

            //New/Update list Item Form. Add or Updates items are on the Catalog DefinitionList list
            SPListItem target;

            // An ID of 0 is the ViewState default and means no item was chosen for editing.
            if (miriTiaIdValue <= 0)
            {
                //Add new Item
                target = spListDefinition.Items.Add();
            }
            else
            {
                //Update
                target = spListDefinition.GetItemById(miriTiaIdValue);
            }

            // The title is read before it is overwritten. For a new item it is empty, so no ribbon
            // action or metadata is removed below.
            var oldName = target.Title;
            target[SPBuiltInFieldId.Title] = miriTiaName;
            
            //Clean HTML from Microsoft Word's left over HTML tags.
            var fixedMiriTiaDef = new StringBuilder(txtBoxMiriTiaCode.Text.FixHtml());

            //remove old data
            fixedMiriTiaDef.Replace("spdef name=\"" + miriTiaName + "\"", "");
            // StringBuilder.Replace changes the builder in place, so all three calls edit the same
            // text. For the name "x", a fragment like spdef name="x" is reduced to an empty string
            // before the code is stored.
            fixedMiriTiaDef.Replace("spdef name=\"" + miriTiaName, "");
            fixedMiriTiaDef.Replace("spdef " + miriTiaName + "\"", "");
            target[Constants.Fields.MiriTiaCode] = fixedMiriTiaDef.ToString();

            target[Constants.Fields.MiriTiaType] = ddlMiriTiaType.SelectedValue;
            target.Update();

            //Creating a metadata file
            var metadataService = new MiriTiaMetadataService();
            metadataService.CreateMetaData(miriTiaName, fixedMiriTiaDef.ToString());

            //Managing custom actions
            var userCustomActionService = new UserCustomActionsService();
            if (!string.IsNullOrEmpty(oldName))
            {
                // Any existing ribbon action is always removed and only re-added when the box is
                // checked. Unchecking the box therefore removes the button, and renaming moves it
                // to the new name.
                userCustomActionService.RemoveAction(oldName);
                //Remove metadata json if name changed
                if (miriTiaName.ToLower() != oldName.ToLower())
                {
                    metadataService.DeleteMetaData(oldName);
                }
            }

            if (chbShowInRibbon.Checked)
                userCustomActionService.AddCustomAction(miriTiaName);

            ShowSuccessMessage("MiriTia is saved. Ribbon may take a few seconds to update.");

            RefreshStoreWidgetsEditor(miriTiaName);

            txtBoxMiriTiaName.Text = txtBoxMiriTiaCode.Text = string.Empty;
            ddlMiriTiaType.SelectedValue = null;
            chbShowInRibbon.Checked = false;
            // Resetting to 0 returns the form to add mode, so the next submit creates a new item
            // instead of overwriting this one.
            miriTiaIdValue = 0;
            LoadMiriTiaList();
            SetPageAndFormType();
        }

        /// <summary>
        /// Import the uploaded settings file: a JSON object of MiriTia name to definition.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImport_Click(object sender, EventArgs e)
        {
            if (!fileSettings.HasFile)
            {
                ShowImportErrorMessage("Please choose a settings file to import.");
                return;
            }

            using (var reader = new StreamReader(fileSettings.FileContent))
            {
                ImportMiriTias(JsonUtil.FromStr<Dictionary<string, string>>(reader.ReadToEnd()));
            }
            LoadMiriTiaList();
        }

        /// <summary>
        /// Export every MiriTia definition as a settings file that imports as it is.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, EventArgs e)
        {
            // As in the metadata, an item with no title is skipped and the first of several items
            // with one title is taken.
            var miriTias = spListDefinition.Items.Cast<SPListItem>().Where(p => p.Title != null).GroupBy(p => p.Title, (title, items) => items.First())
                .ToDictionary(p => p.Title, p => p[Constants.Fields.MiriTiaCode] as string);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.AddHeader("Content-Disposition", "attachment; filename=MiriTiaSettings.json");
            Response.Write(JsonUtil.ToStr(miriTias));
            Response.End();
        }

        /// <summary>
        /// Item Data Binding when RSPRepeater boud to UserDefined MiriTia list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rptMiriTias_ItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            var miriTia = e.Item.DataItem as SPListItem;
            var spTableRow = (System.Web.UI.HtmlControls.HtmlTableRow)e.Item.FindControl("spTableRow");
            var lblName = (Label)e.Item.FindControl("lblName");
            var lblParsingName = (Label)e.Item.FindControl("lblParsingName");
            var lblHtmlDefinition = (Label)e.Item.FindControl("lblHtmlDefinition");
            var lblType= (Label)e.Item.FindControl("lblType");
            var hdMiriTiaId = (HiddenField)e.Item.FindControl("hdMiriTiaId");


            if (miriTia != null)
            {
                if (spTableRow != null)
                {
                    lblParsingName.Text = lblName.Text = miriTia.Title;
                    // The definition is encoded so the stored markup displays as text instead of
                    // rendering.
                    lblHtmlDefinition.Text = Server.HtmlEncode(miriTia[Constants.Fields.MiriTiaCode] as string);
                    // Items without a type, such as those added by import, show as "MiriTia".
                    lblType.Text = (miriTia[Constants.Fields.MiriTiaType] as string) ?? "MiriTia";
                    hdMiriTiaId.Value = miriTia.ID.ToString();
                    spTableRow.Attributes.Add("spId", miriTia.ID.ToString());
                }
            }

            // The no-data footer is shown only when the list has no items. Header and item rows
            // pass through this check without effect.
            if (spListDefinition.Items.Count == 0)
            {
                if (e.Item.ItemType == ListItemType.Footer)
                {
                    Control noData = e.Item.FindControl("tableFooterNoData");
                    if (noData != null)
                    {
                        noData.Visible = true;
                    }
                }
            }
        }

        private void rptMiriTias_ItemCommand(Object source, RepeaterCommandEventArgs e)
        {
            var hdMiriTiaId = (HiddenField)e.Item.FindControl("hdMiriTiaId");

            if (hdMiriTiaId != null)
            {

                if (e.CommandName == "MiriTiaEdit")
                {
                    // Response.Redirect ends the request, so the list is not reloaded on edit.
                    Response.Redirect(WebURL + "?" + qsMiriTiaId + "=" + hdMiriTiaId.Value); //redirect to same page
                    return;
                }

                if (e.CommandName == "MiriTiaDelete")
                {
                    // The title is read before the item is deleted, because the ribbon action and
                    // metadata are keyed by title.
                    var miriTiaId = int.Parse(hdMiriTiaId.Value); //MiriTia's list Item ID

                    //Getting RibbonCommand information
                    var modifiedMiriTia = spListDefinition.GetItemById(miriTiaId);

                    //Remove Ribbon Command and metadata if exist
                    var spMetadataService = new MiriTiaMetadataService();
                    var userCustomActionService = new UserCustomActionsService();

                    userCustomActionService.RemoveAction(modifiedMiriTia.Title);
                    spMetadataService.DeleteMetaData(modifiedMiriTia.Title);

                    //Remove the MiriTia's definition item
                    spListDefinition.Items.DeleteItemById(miriTiaId);
                }

                LoadMiriTiaList();
            }
        }



        #endregion

        #region "Methods"

        /// <summary>
        /// Create an SP List
        /// </summary>
        /// <param name="name">List name</param>
        /// <returns>Imported SPList</returns>
        private SPList CreateList(string name)
        {
            SPContext.Current.Site.RootWeb.Lists.Add(name, string.Empty, SPListTemplateType.GenericList);

            // The new list is fetched by name, since the returned GUID is not used.
            var list = SPContext.Current.Site.RootWeb.Lists[name];
            // The list is hidden so it does not appear in the site's normal list navigation.
            list.Hidden = true;
            list.Update();

            return list;
        }

        /// <summary>
        /// Prepare the NotificationAref divs
        /// </summary>
        private void SetGeneratorMsg()
        {
            lnkCancel.Visible = false;
            //Import settings notifications
            divImportNotifications.Visible =
            divImportSuccessNotification.Visible =
            divImportErrorNotification.Visible =
            divImportInfoNotification.Visible =
            //MiriTia definition notifications
            divOverrideNotification.Visible =
            divSuccessNotification.Visible =
            divErrorNotification.Visible = false;
        }

        private void SetPageAndFormType()
        {
            if (miriTiaIdValue > 0)
            {
                //A/MiriTia Edit mode. Page = Edit MiriTia, Form Text = update
                SPListItem currentMiriTiaItem = spListDefinition.GetItemById(miriTiaIdValue);
                lblAddMiriTiaHeader.Text = "Edit " + currentMiriTiaItem.Title + " MiriTia";

                txtBoxMiriTiaName.Text = currentMiriTiaItem.Title;
                txtBoxMiriTiaCode.Text = currentMiriTiaItem[Constants.Fields.MiriTiaCode] as string;
                ddlMiriTiaType.SelectedValue = currentMiriTiaItem[Constants.Fields.MiriTiaType] as string;
                lnkCancel.Visible = true;

                //Setting Ribbon Checkbox = Checked
                var userCustomActionService = new UserCustomActionsService();
                // The checkbox reflects whether a ribbon action with this title exists, not a
                // stored setting.
                chbShowInRibbon.Checked = userCustomActionService.IsActionExist(currentMiriTiaItem.Title);
            }
            else
            {
                //B/Add new MiriTia Mode. Page = New MiriTia, Form Text = submit
                lblAddMiriTiaHeader.Text = AddMiriTiaTextHeader;
            }
        }

        private void LoadMiriTiaList()
        {
            var miriTiaItems = spListDefinition.Items.Cast<SPListItem>().OrderBy(p => p.Title);

            rptMiriTias.DataSource = miriTiaItems;
            rptMiriTias.DataBind();
        }

        private void ShowErrorMessage(string message)
        {
            divErrorNotification.Visible = true;
            lblErrorNotification.Text = message;
        }

        private void RefreshStoreWidgetsEditor(string miriTiaName)
        {
        }

        private void ShowSuccessMessage(string message)
        {
            divSuccessNotification.Visible = true;
            lblSuccessNotification.Text = message;
        }

        private void ShowImportErrorMessage(string message)
        {
            divImportNotifications.Visible = true;
            divImportErrorNotification.Visible = true;
            lblImportErrorNotification.Text = message;
        }

        /// <summary>
        /// Prepare the list with new fields as MiriTia info to enable standard behavior with the MiriTias
        /// </summary>
        /// <param name="spListDefinition">SPList</param>
        private void CreateItemTypeFields(SPList spListDefinition)
        {
            if (!spListDefinition.Fields.ContainsField(Constants.Fields.MiriTiaCode))
            {
                spListDefinition.Fields.Add(Constants.Fields.MiriTiaCode, SPFieldType.Note, true);
                spListDefinition.Update();
            }
            if (!spListDefinition.Fields.ContainsField(Constants.Fields.MiriTiaType))
            {
                spListDefinition.Fields.Add(Constants.Fields.MiriTiaType, SPFieldType.Text, true);
                spListDefinition.Update();
            }
            // Removing this field on every access keeps lists created with it in line with the
            // current schema.
            if (spListDefinition.Fields.ContainsField(Constants.Fields.MiriTiaIsActive))
            {
                spListDefinition.Fields.Delete(Constants.Fields.MiriTiaIsActive);
                spListDefinition.Update();
            }
        }

        /// <summary>
        /// Generates edirect url
        /// </summary>
        /// <param name="spServerRelativeUrl">web url</param>
        /// <param name="url">uri</param>
        /// <returns></returns>
        private string GetRedirectUrl(string spServerRelativeUrl, string uri)
        {
            // Trimming both sides avoids a double slash. For example, "/sites/a/" with
            // "/_layouts/x.aspx" gives "/sites/a/_layouts/x.aspx".
            spServerRelativeUrl = spServerRelativeUrl.TrimEnd(new char[] { '/' });
            uri = uri.TrimStart(new char[] { '/' });

            return string.Format("{0}/{1}", spServerRelativeUrl, uri);
        }

        /// <summary>
        /// Adds new MiriTias to the list or updates the definition of existing ones
        /// </summary>
        /// <param name="miriTiasList"></param>
        /// <returns></returns>
        private void ImportMiriTias(Dictionary<string, string> miriTiasList)
        {
            bool isSomeStudioMiriTiasNotImported = false;
            bool isSomeStudioMiriTiasImported = false;

            var currentItems = spListDefinition.Items.Cast<SPListItem>().ToList();

            foreach (var miritia in miriTiasList)
            {

                var miriTiaName = GetValidMiriTiaName(miritia.Key);

                //Validate empty parameters
                if (string.IsNullOrEmpty(miritia.Key) || string.IsNullOrEmpty(miritia.Value) ||
                        //Validate MiriTia Name validity
                        !IsMiriTiaNameValid(miriTiaName))
                {
                    isSomeStudioMiriTiasNotImported = true;
                    continue;
                }
                // Import matches existing items, and titles new ones, by the normalised name checked
                // above, as a save does; a new item joins the items matched by the later entries.
                var item = currentItems.FirstOrDefault(p => p.Title?.ToLower() == miriTiaName);

                //No title in spItems, so we add a new MiriTia        
                if (item == null)
                {
                    item = spListDefinition.AddItem();
                    item[SPBuiltInFieldId.Title] = miriTiaName;
                    currentItems.Add(item);
                }

                // Only the code field is written on import; the type and ribbon action are left as
                // they were.
                item[Constants.Fields.MiriTiaCode] = miritia.Value;
                item.Update();
                isSomeStudioMiriTiasImported = true;
            }

            if(isSomeStudioMiriTiasImported)
            {
                divImportNotifications.Visible = divImportSuccessNotification.Visible = true;
            }
            if(isSomeStudioMiriTiasNotImported)
            {
                ShowImportErrorMessage("Error importing some of the MiriTias. Make sure you have correct MiriTia name and definition.");
            }
        }

        /// <summary>
        /// Convert MiriTia name to lower case and replace multiply space to single
        /// </summary>
        /// <param name="miriTiaName">MiriTia's name</param>
        /// <returns></returns>
        private string GetValidMiriTiaName(string miriTiaName)
        {
            // Null and empty input both return empty, which callers treat as a missing required
            // field.
            if (!string.IsNullOrEmpty(miriTiaName))
                return Regex.Replace(miriTiaName.ToLower(), @"[ ]{2,}", @" ");
            else
                return string.Empty;
        }

        /// <summary>
        /// Check the MiriTia's name validity
        /// </summary>
        /// <param name="miriTiaName">MiriTia's name</param>
        /// <returns></returns>
        private bool IsMiriTiaNameValid(string miriTiaName)
        {
            //Checking if there is no Illegal characters
            if(!Regex.IsMatch(miriTiaName, @"^[a-zA-Z0-9 \-!\+_@]+$"))
            {
                // Only letters, digits, space, '-', '!', '+', '_' and '@' are allowed. An empty
                // name fails because the pattern needs at least one character.
                return false;
            }

            return true;
        }

        protected override void WireControls(Control userControl)
        {
            rptMiriTias = (Repeater)userControl.FindControl("rptMiriTias");
            lblAddMiriTiaHeader = (Label)userControl.FindControl("lblAddMiriTiaHeader");
            divSuccessNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divSuccessNotification");
            lblSuccessNotification = (Label)userControl.FindControl("lblSuccessNotification");
            divErrorNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divErrorNotification");
            lblErrorNotification = (Label)userControl.FindControl("lblErrorNotification");
            divOverrideNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divOverrideNotification");
            lblOverrideNotification = (Label)userControl.FindControl("lblOverrideNotification");
            txtBoxMiriTiaName = (TextBox)userControl.FindControl("txtBoxMiriTiaName");
            txtBoxMiriTiaCode = (TextBox)userControl.FindControl("txtBoxMiriTiaCode");
            ddlMiriTiaType = (DropDownList)userControl.FindControl("ddlMiriTiaType");
            chbShowInRibbon = (CheckBox)userControl.FindControl("chbShowInRibbon");
            btnSubmit = (Button)userControl.FindControl("btnSubmit");
            btnExport = (Button)userControl.FindControl("btnExport");
            btnImport = (Button)userControl.FindControl("btnImport");
            fileSettings = (FileUpload)userControl.FindControl("fileSettings");
            lnkCancel = (HyperLink)userControl.FindControl("lnkCancel");
            divImportNotifications = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divImportNotifications");
            divImportSuccessNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divImportSuccessNotification");
            divImportErrorNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divImportErrorNotification");
            divImportInfoNotification = (System.Web.UI.HtmlControls.HtmlGenericControl)userControl.FindControl("divImportInfoNotification");
            lblImportErrorNotification = (Label)userControl.FindControl("lblImportErrorNotification");
            lblImportInfoNotification = (Label)userControl.FindControl("lblImportInfoNotification");

            // Handlers are attached here because the controls are looked up by ID rather than
            // declared. A missing control ID throws at this point.
            rptMiriTias.ItemDataBound += rptMiriTias_ItemDataBound;
            rptMiriTias.ItemCommand += rptMiriTias_ItemCommand;
            btnSubmit.Click += btnSubmit_Click;
            btnImport.Click += btnImport_Click;
            btnExport.Click += btnExport_Click;
        }
        #endregion

    }
}
