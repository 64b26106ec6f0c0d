/*
 * Lets an administrator view, activate and deactivate a product license and assign licensed
 * SharePoint users, keeping the state in SharePoint farm and server property bags. WireControls
 * binds the fields to the markup's controls and attaches the handlers. Page_Load fills the view
 * from the current license on the first request only. Each button handler changes the license or
 * the user list and then redraws the view through LoadLicenseInfo. ViewState carries the
 * licensed-user count, the per-server licensing flag and the licensed server id across postbacks,
 * and licensed users are stored as JSON in one farm property.
 */
using Licensing;
using LogicNP.CryptoLicensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using MiriTia.Common.Controls;
using MiriTia.Common.Helpers;
using MiriTia.Foundation.Common.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace MiriTia.Foundation.Common.Controls {
    public class LicensingPage : UserControlBase {

        private Label lblMachineCode;
        private HtmlGenericControl divLicenseActicated;
        private Literal lblLicenseKey;
        private Button btnDeactivateLicense;
        private HtmlGenericControl divActicationForm;
        private TextBox txtBoxLicenseCode;
        private HtmlAnchor btnActivate;
        private HtmlGenericControl divActivationError;
        private Label lblActivationError;
        private HtmlGenericControl divSPUsers;
        private Repeater rptUsers;
        private HtmlButton btnSaveUsers;
        private HtmlGenericControl divUsersSaveStatus;
        private HtmlGenericControl divOldLicenseActivated;
        private Label lblLicenseStatus;

        /// <summary>
        /// Property-bag key with two uses: IsPerServerLicensing reports per-server licensing when
        /// some server carries it and the farm does not, and ResetLicensedUsers acts only on
        /// objects that carry it.
        /// </summary>
        private const string _spFarmPropPerServerLicensing = "miritia_perserverlicensing";
        private const string _spFarmPropLicenseCode = "miritia_license_code";
        /// <summary>
        /// Holds the licensed users as JSON encoded to UTF-16 bytes, as written by
        /// btnSaveUsers_Click and read by GetSaveLicensedUsers.
        /// </summary>
        private const string _spFarmPropLicensedUsers = "MiritiaLicenseUsers";

        /// <summary>
        /// ViewState keys, so these values survive postbacks without asking the farm again.
        /// </summary>
        private const string _vsNumOfLicensedUsers = "MiritiaNoLicensedUsers";
        private const string _vsPerServerLicensing = "MiritiaPerServerLicensing";
        private const string _vsLicensedServerId = "MiritiaLicensedServerId";

        public LicensingPage() {
        }

        /// <summary>
        /// Null until LoadLicensedUsers stores a positive user count from the license; Page_Init
        /// and btnSaveUsers_Click both depend on it.
        /// </summary>
        private int? _numOfLicensedUsers {
            get {
                return (int?)ViewState[_vsNumOfLicensedUsers];
            }
            set {
                ViewState[_vsNumOfLicensedUsers] = value;
            }
        }

        /// <summary>
        /// Computed at most once per view state: the first read calls IsPerServerLicensing, and the
        /// assignment both caches the result and returns it. DeactivateOldLicense later forces it
        /// to false.
        /// </summary>
        public bool PerServerLicensing {
            get {
                var perServerLicensing = (bool?)ViewState[_vsPerServerLicensing];
                if (perServerLicensing.HasValue)
                {
                    return perServerLicensing.Value;
                }
                else
                {
                    return PerServerLicensing = IsPerServerLicensing();
                }
            }
            set {
                ViewState[_vsPerServerLicensing] = value;
            }
        }

        /// <summary>
        /// Set only by IsPerServerLicensing when it finds a flagged server; LoadCurrentLicense
        /// parses it as a Guid to pick that server.
        /// </summary>
        public string LicensedServerId {
            get {
                return (string)ViewState[_vsLicensedServerId];
            }
            set {
                ViewState[_vsLicensedServerId] = value;
            }
        }

        /// <summary>
        /// When a licensed-user count is already available at this point, binds that many blank
        /// rows so the repeater has its pickers before postback values are applied.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e) {
            if (_numOfLicensedUsers != null) {
                ShowEmptyUserControls();
            }
        }

        /// <summary>
        /// The save status is hidden on every request and shown again only by the save handler; on
        /// postbacks the handlers, not this method, redraw the license view.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            divUsersSaveStatus.Visible = false;
            if (!Page.IsPostBack) {
                LoadLicenseInfo();
            }
        }

        /// <summary>
        /// Rebuilds the licensed-user list from the repeater rows, applies the one-year lock rules
        /// and the licensed-user limit, and then writes the list to the farm. An early return
        /// happens before anything is persisted, so a rejected save leaves the stored list
        /// untouched.
        /// </summary>
        protected void btnSaveUsers_Click(object sender, EventArgs e) {
            try {
                divUsersSaveStatus.InnerHtml = "";
                divUsersSaveStatus.Visible = true;

                var users = GetSaveLicensedUsers();
                var usersToBeAdded = new List<string>();
                // A locked row shows its login in the text box, so the text box is read first.
                // This keeps locked users in the new list even though their picker is hidden.
                foreach (RepeaterItem item in rptUsers.Items) {
                    var managerCtrl = (PeopleEditor)item.FindControl("peopleEditor");
                    var txtMngCtrl = (TextBox)item.FindControl("txtLoginName");

                    if (managerCtrl != null && txtMngCtrl != null) {
                        if (!managerCtrl.IsValid) {
                            ShowSaveUserError("Some of the users added are unknown");
                            return;
                        } else {

                            if (!string.IsNullOrEmpty(txtMngCtrl.Text)) {
                                usersToBeAdded.Add(txtMngCtrl.Text.Trim().ToLower());
                            } else if (!string.IsNullOrEmpty(managerCtrl.CommaSeparatedAccounts)) {
                                var nameText = managerCtrl.CommaSeparatedAccounts;
                                // A picker holding several accounts, e.g. "a,b", splits into 2
                                // parts and that row contributes nothing.
                                if (nameText.Split(',').Count() == 1) {
                                    usersToBeAdded.Add(nameText.Trim().ToLower());
                                }
                            }
                        }
                    }
                }

                // Iterates over a copy so that removing from users inside the loop is allowed.
                // Stored names are matched exactly against the trimmed, lowercased names collected
                // above.
                foreach (var user in users.ToArray()) {
                    if (!usersToBeAdded.Contains(user.LoginName)) {

                        // A lock that ended in the past gives a non-negative difference; e.g.
                        // LockingEnds one day ago gives +1440 minutes, so the user may be removed.
                        if ((DateTime.Now - user.LockingEnds).TotalMinutes >= 0) {
                            var removed = users.Remove(user);
                            Log.WriteEvent("Removed licensed SharePoint user", new LogValue<string>(user.LoginName), null, null);
                        } else {
                            ShowSaveUserError("You are not allowed to remove a user during the locking period");
                            return;
                        }

                    }
                }
                foreach (var user in usersToBeAdded) {
                    if (!users.Any(u => u.LoginName == user)) {
                        // Each newly added user is locked for one year from the current local
                        // time.
                        users.Add(new MiriTiaUser() { LoginName = user, LockingEnds = DateTime.Now.AddYears(1) });
                        Log.WriteEvent("Added licensed SharePoint user", new LogValue<string>(user), null, null);
                    }
                }

                // Checked after the merge, so the limit covers kept and new users together; e.g.
                // with a limit of 3, two kept users plus two new ones give 4 and the save is
                // refused.
                if (users.Count > _numOfLicensedUsers.Value) {
                    ShowSaveUserError("Maximum allowed SharePoint users exceeded. max allowed: " + _numOfLicensedUsers.Value + ".");
                    return;
                }

                var spFarm = SPFarm.Local;
                // An empty list removes the property instead of storing an empty array, so
                // GetSaveLicensedUsers falls back to its empty list.
                if (users.Count > 0) {
                    var json = JsonUtil.ToStr(users, false);
                    spFarm.Properties[_spFarmPropLicensedUsers] = System.Text.Encoding.Unicode.GetBytes(json);
                } else if (spFarm.Properties.ContainsKey(_spFarmPropLicensedUsers)) {
                    spFarm.Properties.Remove(_spFarmPropLicensedUsers);
                }
                // Persists the property-bag change; without Update the edit stays in memory only.
                spFarm.Update();

                divUsersSaveStatus.Visible = true;

                // Redraws the rows from the saved list, so users just added now appear as locked.
                LoadLicenseInfo();
            } catch (Exception ex) {
                // Failures are only logged, and the user sees an empty status area.
                Log.WriteErrorMessage("Error while saving users: " + ex);
            }
        }

        /// <summary>
        /// Applies the typed license code. An invalid code is refused with an error unless the
        /// request carries a Force query parameter, in which case it is saved anyway. With an empty
        /// code the view is left as it is and only the error area's visibility is updated.
        /// </summary>
        protected void btnActivate_Click(object sender, EventArgs e) {
            SPCryptoLicense spCryptoLicense = null;
            try {
                spCryptoLicense = new LicenseSettings().LoadLicense();
                lblActivationError.Text = string.Empty;
                if (!string.IsNullOrEmpty(txtBoxLicenseCode.Text)) {
                    spCryptoLicense.LicenseCode = txtBoxLicenseCode.Text;
                    if (spCryptoLicense.Status2 != LicenseStatus.Valid) {
                        // Only the presence of Force matters, not its value.
                        if (Request.QueryString["Force"] == null) {

                            string errorMsg = string.Empty;

                            switch (spCryptoLicense.Status2) {
                                case LicenseStatus.Expired:
                                    errorMsg = "Expired! Go to your online license account at <a href='https://www.product-vendor.example/licenses-account/?show=purchases' style='text-decoration:underline;color:#fff;' target='_blank'>Click here</a> to renew your your subscription";
                                    break;
                                default:
                                    // Drops a generic line from the combined library message so
                                    // that only the specific reasons remain.
                                    errorMsg = spCryptoLicense.GetAllStatusExceptionsAsString().Replace("  - A valid license code or key is required.", string.Empty);
                                    break;
                            }

                            // The link reloads the page with Force in the query string. Postbacks
                            // from that page keep the query string, so the next activation skips
                            // this check.
                            lblActivationError.Text = errorMsg + "&nbsp;&nbsp;or&nbsp;&nbsp;<br/><br/><a href='?Force=true&AllowedVersion=1.5&ErrorDetails=" + HttpUtility.UrlEncode(spCryptoLicense.GetAllStatusExceptionsAsString()) + "' style='font-style:italic;font-size:12px;color:#fff;'>force overwrite existing licensing</a>";
                            divActivationError.Visible = !string.IsNullOrEmpty(lblActivationError.Text);
                            return;
                        }
                    }
                    if (spCryptoLicense.Save()) {
                        // The code is also kept in the farm property bag, which LoadLicenseInfo
                        // prefers when it shows the license key.
                        SPFarm.Local.Properties[_spFarmPropLicenseCode] = txtBoxLicenseCode.Text;
                        SPFarm.Local.Update();

                        Log.WriteEvent("License Registered!", null, spCryptoLicense.Info(), null);
                        // With a farm-wide license now saved, any per-server licenses are reset so
                        // that only the farm-wide one stays in effect.
                        DeactivateOldLicense();
                        txtBoxLicenseCode.Text = string.Empty;
                    }
                    LoadLicenseInfo(spCryptoLicense);
                }
                divActivationError.Visible = !string.IsNullOrEmpty(lblActivationError.Text);
            } catch (Exception ex) {
                Log.WriteErrorMessage("ActivateLicense Error: " + ex);
            } finally {
                // Runs on the early error return as well, so the license object is always
                // disposed.
                spCryptoLicense?.Dispose();
            }
        }

        /// <summary>
        /// Resets per-server licenses before the farm, so DeactivateOldLicense leaves
        /// PerServerLicensing false and LoadCurrentLicense then loads the farm-wide license for the
        /// redraw.
        /// </summary>
        protected void btnDeactivateLicense_Click(object sender, EventArgs e) {
            SPCryptoLicense spCryptoLicense = null;
            try {
                DeactivateOldLicense();
                // Acts only if the farm's own property bag holds the per-server key; otherwise
                // nothing at farm level is changed.
                ResetLicensedUsers(SPFarm.Local);
                spCryptoLicense = LoadCurrentLicense();
                txtBoxLicenseCode.Text = string.Empty;
                LoadLicenseInfo(spCryptoLicense);

                Log.WriteEvent("License was deactivated!", null, spCryptoLicense.Info(), null);
            } catch (Exception ex) {
                Log.WriteErrorMessage("Failed to deactivate Product: " + ex);
            } finally {
                spCryptoLicense?.Dispose();
            }
        }

        /// <summary>
        /// Fills one repeater row. The header numbers rows from 1. A user still locked is shown
        /// read-only in a text box with a note, while an unlocked user is preloaded into the people
        /// picker. Blank padding rows keep the default controls.
        /// </summary>
        protected void rptUsers_ItemDataBound(object sender, RepeaterItemEventArgs e) {
            var user = e.Item.DataItem as MiriTiaUser;
            var managerCtrl = (PeopleEditor)e.Item.FindControl("peopleEditor");
            var txtMngCtrl = (TextBox)e.Item.FindControl("txtLoginName");
            var infoCtrl = (Label)e.Item.FindControl("peInfo");
            var headerCtrl = (HtmlGenericControl)e.Item.FindControl("peHeader");

            if (user == null || managerCtrl == null || txtMngCtrl == null) {
                return;
            }
            headerCtrl.InnerText = "Licensed User " + (e.Item.ItemIndex + 1);

            if (!string.IsNullOrEmpty(user.LoginName)) {
                // A lock ending in the future gives a negative difference; e.g. six months ahead
                // means the row is locked.
                var diff = DateTime.Now - user.LockingEnds;
                if (diff.TotalMinutes < 0) {
                    txtMngCtrl.Text = user.LoginName;
                    managerCtrl.Visible = false;
                    txtMngCtrl.Visible = true;
                    infoCtrl.Visible = true;
                    infoCtrl.Text = $"locked until {user.LockingEnds}. </br>Manager need to be unlocked before removing license</newline>";
                } else {
                    var e2 = new PickerEntity();
                    e2.Key = user.LoginName;
                    // Resolving the stored login through ValidateEntity lets the picker show it as
                    // a checked entity, so IsValid holds on the next save.
                    managerCtrl.UpdateEntities(new System.Collections.ArrayList { managerCtrl.ValidateEntity(e2) });
                }
            }
        }

        /// <summary>
        /// Does anything only when per-server licensing was detected. It resets every server whose
        /// role is valid and then clears the flag in ViewState, which also makes LoadCurrentLicense
        /// use the farm-wide license from then on.
        /// </summary>
        private void DeactivateOldLicense() {
            if (PerServerLicensing) {
                foreach (SPServer server in SPFarm.Local.Servers) {
                    if (server.Role != SPServerRole.Invalid) {
                        ResetLicensedUsers(server);
                    }
                }
                PerServerLicensing = false;
            }
        }

        /// <summary>
        /// Works on either the farm or one server and is skipped unless that object carries the
        /// per-server key. It deactivates the license through the library, blanks its code, removes
        /// the stored code property, and saves both the license and the object.
        /// </summary>
        private void ResetLicensedUsers(SPPersistedObject farmOrServer) {
            if (farmOrServer.Properties.ContainsKey(_spFarmPropPerServerLicensing)) {
                CryptoLicense spCryptoLicense2 = null;
                try {
                    spCryptoLicense2 = new LicenseSettings().LoadLicense(farmOrServer);
                    string deactivateMessage = spCryptoLicense2.Deactivate();
                    spCryptoLicense2.LicenseCode = string.Empty;
                    if (farmOrServer.Properties.ContainsKey(_spFarmPropLicenseCode)) {
                        farmOrServer.Properties.Remove(_spFarmPropLicenseCode);
                    }
                    spCryptoLicense2.Save();
                    farmOrServer.Update();
                } finally {
                    spCryptoLicense2?.Dispose();
                }
            }
        }

        /// <summary>
        /// Any failure while loading is swallowed, so the panels keep their markup defaults.
        /// </summary>
        private void LoadLicenseInfo() {
            SPCryptoLicense license = null;
            try {
                license = LoadCurrentLicense();
                LoadLicenseInfo(license);
            } catch (Exception) {
            } finally {
                license?.Dispose();
            }
        }

        /// <summary>
        /// Hides every section first and then shows only those that match the license. An invalid
        /// license shows the activation form. A trial shows the form together with its remaining
        /// days. Any other valid license shows the activated panel, plus either the per-server
        /// notice or the user list.
        /// </summary>
        private void LoadLicenseInfo(SPCryptoLicense spCryptoLicense) {
            divActicationForm.Visible = divLicenseActicated.Visible = divOldLicenseActivated.Visible = divSPUsers.Visible = false;
            SPCryptoLicense currentLicense = spCryptoLicense;

            var licenseInfo = new LicenseInfo {
                IsOnDemand = LicenseSettings.IsOnDemand(currentLicense),
                IsTrial = LicenseSettings.IsEvaluation(currentLicense),
                IsValid = currentLicense.Status2 == LogicNP.CryptoLicensing.LicenseStatus.Valid,
                NoLicense = LicenseSettings.NoLicense(currentLicense)
            };
            // True only for a valid license that is neither a trial nor on-demand.
            licenseInfo.IsInfinity = licenseInfo.IsValid
                                            ? (licenseInfo.IsTrial ? false : licenseInfo.IsOnDemand == false ? true : false)
                                            : false;
            licenseInfo.HasDateExpires = currentLicense.HasDateExpires;

            if (licenseInfo.IsValid) {
                if (licenseInfo.IsTrial == true) {
                    if (currentLicense.HasDateExpires) {
                        // Adding 1 counts a partial day as a day; e.g. an expiry 2.5 days away
                        // gives Days = 2 and therefore 3 days left.
                        licenseInfo.DaysLeft = (currentLicense.DateExpires - DateTime.Now).Days + 1;
                        licenseInfo.DateExpires = currentLicense.DateExpires.ToString("dd MMM yyy");
                    } else {
                        // Without an expiry date, the remaining usage days from the license stand
                        // in for days left.
                        licenseInfo.DaysLeft = (int)currentLicense.RemainingUsageDays;
                    }
                    licenseInfo.MaxDays = (int)currentLicense.MaxUsageDays;
                    divActicationForm.Visible = true;
                } else {
                    if (licenseInfo.IsOnDemand) {
                        if (currentLicense.HasDateExpires) {
                            licenseInfo.DaysLeft = (currentLicense.DateExpires - DateTime.Now).Days + 1;
                            licenseInfo.DateExpires = currentLicense.DateExpires.ToString("dd MMM yyy");
                        } else {
                            licenseInfo.DaysLeft = (int)currentLicense.RemainingUsageDays;
                        }
                        licenseInfo.MaxDays = (int)currentLicense.MaxUsageDays;
                    }

                    divLicenseActicated.Visible = true;
                    if (PerServerLicensing) {
                        divOldLicenseActivated.Visible = true;
                    } else {
                        licenseInfo.UsersNum = LoadLicensedUsers(currentLicense);
                    }

                    // The code saved in the farm property wins over the license object's code, and
                    // any error here leaves the key label unchanged.
                    try {
                        var spFarm = SPFarm.Local;
                        if (spFarm.Properties.ContainsKey(_spFarmPropLicenseCode)) {
                            lblLicenseKey.Text = spFarm.Properties[_spFarmPropLicenseCode].ToString();
                        } else {
                            lblLicenseKey.Text = currentLicense.LicenseCode;
                        }
                    } catch (Exception) {
                    }
                }
            } else {
                divActicationForm.Visible = true;
            }
            // The machine code and the status are filled in every state, including an invalid
            // license.
            lblMachineCode.Text = currentLicense.GetLocalMachineCodeAsString();
            lblLicenseStatus.Text = JsonUtil.ToStr(licenseInfo, true);
        }

        /// <summary>
        /// Reading PerServerLicensing first matters, because on first use it also sets
        /// LicensedServerId, which picks the server whose license is loaded.
        /// </summary>
        private SPCryptoLicense LoadCurrentLicense() {
            SPCryptoLicense spCryptoLicense;
            if (PerServerLicensing) {
                var licensedServer = SPFarm.Local.Servers[new Guid(LicensedServerId)];
                spCryptoLicense = new LicenseSettings().LoadLicense(licensedServer);
            } else {
                spCryptoLicense = new LicenseSettings().LoadLicense();
            }
            return spCryptoLicense;
        }

        /// <summary>
        /// A count of zero or less leaves the user section hidden and stores no count. Otherwise
        /// the saved list is cut or padded to exactly the count; e.g. a count of 3 with 1 saved
        /// user gives 1 user plus 2 blank rows, and 5 saved users give the first 3.
        /// </summary>
        private int LoadLicensedUsers(CryptoLicense currentLicense) {
            var numOfUsers = LicenseSettings.GetNumberOfUsers(currentLicense);

            if (numOfUsers > 0) {
                divSPUsers.Visible = true;

                _numOfLicensedUsers = numOfUsers;

                var users = GetSaveLicensedUsers().Take(numOfUsers).ToList();
                while (users.Count < numOfUsers) {
                    users.Add(new MiriTiaUser());
                }

                rptUsers.DataSource = users;
                rptUsers.DataBind();
            }
            return numOfUsers;
        }

        private void ShowEmptyUserControls() {
            var userList = new List<MiriTiaUser>();
            // While the count is null, comparing i to it is false, so no rows are bound.
            for (int i = 0; i < _numOfLicensedUsers; i++) {
                userList.Add(new MiriTiaUser());
            }
            rptUsers.DataSource = userList;
            rptUsers.DataBind();
        }

        /// <summary>
        /// Reads the stored bytes back as UTF-16 JSON. A missing property or empty text gives an
        /// empty list rather than null.
        /// </summary>
        private List<MiriTiaUser> GetSaveLicensedUsers() {
            var spFarm = SPFarm.Local;
            if (spFarm.Properties.ContainsKey(_spFarmPropLicensedUsers)) {
                var usersBytes = spFarm.Properties[_spFarmPropLicensedUsers] as byte[];
                var json = System.Text.Encoding.Unicode.GetString(usersBytes);
                if (!string.IsNullOrEmpty(json)) {
                    return JsonUtil.FromStr<List<MiriTiaUser>>(json);
                }
            }
            return new List<MiriTiaUser>();
        }

        private bool IsPerServerLicensing() {
            // A key on the farm itself means farm-wide licensing. Otherwise the first server with
            // a valid role that carries the key wins, and its id is kept for LoadCurrentLicense.
            if (SPFarm.Local.Properties.ContainsKey(_spFarmPropPerServerLicensing)) {
                return false;
            } else {
                foreach (SPServer server in SPFarm.Local.Servers) {
                    if (server.Role != SPServerRole.Invalid) {
                        if (server.Properties.ContainsKey(_spFarmPropPerServerLicensing)) {
                            LicensedServerId = server.Id.ToString();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps the message in dismissible alert markup and replaces whatever the status area
        /// held.
        /// </summary>
        private void ShowSaveUserError(string errorMsg) {
            var beginning = "<div class=\"alert alert-danger\"><button type=\"button\" class=\"close\" data-dismiss=\"alert\" aria-hidden=\"true\">&times;</button><strong>Error!</strong> ";
            var ending = "</div>";
            divUsersSaveStatus.InnerHtml = $"{beginning}{errorMsg}{ending}";
        }

        /// <summary>
        /// Looks up each field by its markup ID, where a control of a different type makes the cast
        /// throw, and attaches the handlers. The anchor and the HTML button use ServerClick, not
        /// Click.
        /// </summary>
        protected override void WireControls(Control userControl) {
            lblMachineCode = (Label)userControl.FindControl("lblMachineCode");
            divLicenseActicated = (HtmlGenericControl)userControl.FindControl("divLicenseActicated");
            lblLicenseKey = (Literal)userControl.FindControl("lblLicenseKey");
            btnDeactivateLicense = (Button)userControl.FindControl("btnDeactivateLicense");
            divActicationForm = (HtmlGenericControl)userControl.FindControl("divActicationForm");
            txtBoxLicenseCode = (TextBox)userControl.FindControl("txtBoxLicenseCode");
            btnActivate = (HtmlAnchor)userControl.FindControl("btnActivate");
            divActivationError = (HtmlGenericControl)userControl.FindControl("divActivationError");
            lblActivationError = (Label)userControl.FindControl("lblActivationError");
            divSPUsers = (HtmlGenericControl)userControl.FindControl("divSPUsers");
            rptUsers = (Repeater)userControl.FindControl("rptUsers");
            btnSaveUsers = (HtmlButton)userControl.FindControl("btnSaveUsers");
            divUsersSaveStatus = (HtmlGenericControl)userControl.FindControl("divUsersSaveStatus");
            divOldLicenseActivated = (HtmlGenericControl)userControl.FindControl("divOldLicenseActivated");
            lblLicenseStatus = (Label)userControl.FindControl("lblLicenseStatus");
            btnActivate.ServerClick += btnActivate_Click;
            btnDeactivateLicense.Click += btnDeactivateLicense_Click;
            btnSaveUsers.ServerClick += btnSaveUsers_Click;
            rptUsers.ItemDataBound += rptUsers_ItemDataBound;
        }
    }
}
