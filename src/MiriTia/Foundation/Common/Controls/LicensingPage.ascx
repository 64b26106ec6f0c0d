<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.LicensingPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Licensing</h1>
    <p>Machine code: <asp:Label ID="lblMachineCode" runat="server" /></p>
    <p>Status: <asp:Label ID="lblLicenseStatus" runat="server" /></p>
    <div id="divLicenseActicated" runat="server">
        <p>License code: <asp:Literal ID="lblLicenseKey" runat="server" /></p>
        <asp:Button ID="btnDeactivateLicense" runat="server" Text="Deactivate" />
    </div>
    <div id="divOldLicenseActivated" runat="server">A per-server license is activated.</div>
    <div id="divActicationForm" runat="server">
        <asp:TextBox ID="txtBoxLicenseCode" runat="server" TextMode="MultiLine" />
        <a id="btnActivate" runat="server">Activate</a>
        <div id="divActivationError" runat="server"><asp:Label ID="lblActivationError" runat="server" /></div>
    </div>
    <div id="divSPUsers" runat="server">
        <asp:Repeater ID="rptUsers" runat="server">
            <ItemTemplate>
                <h4 id="peHeader" runat="server"></h4>
                <SharePoint:PeopleEditor ID="peopleEditor" runat="server" />
                <asp:TextBox ID="txtLoginName" runat="server" Visible="false" />
                <asp:Label ID="peInfo" runat="server" Visible="false" />
            </ItemTemplate>
        </asp:Repeater>
        <button id="btnSaveUsers" runat="server">Save users</button>
        <div id="divUsersSaveStatus" runat="server"></div>
    </div>
</div>
