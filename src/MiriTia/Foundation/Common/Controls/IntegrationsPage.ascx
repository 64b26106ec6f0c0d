<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.IntegrationsPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Integrations</h1>
    <p>
        <asp:TextBox ID="txtBoxClearCacheDateStamp" runat="server" />
        <a id="btnClearCache" runat="server">Clear cache</a>
        <asp:Label ID="lblResult" runat="server" />
    </p>
</div>
