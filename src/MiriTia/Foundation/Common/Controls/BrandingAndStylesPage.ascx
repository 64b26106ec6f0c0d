<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.BrandingAndStylesPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Branding and styles</h1>
    <div id="divSuccessNotification" runat="server"><asp:Label ID="lblSuccessNotification" runat="server" /></div>
    <div id="divErrorNotification" runat="server"><asp:Label ID="lblErrorNotification" runat="server" /></div>
    <p><asp:Label ID="lblUserNotAdmin" runat="server" /></p>
    <p><asp:Label ID="lblUserNotDesigner" runat="server" /></p>
    <section id="sectionInheritSettings" runat="server">
        <asp:CheckBox ID="chkBoxInherit" runat="server" Text="Use the settings of the parent site" />
    </section>
    <p>
        <button id="btnSubmit" runat="server">Submit</button>
        <a id="btnCustomize" runat="server">Customize</a>
    </p>
</div>
