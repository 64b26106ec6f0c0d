<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.DashboardPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Dashboard</h1>
    <p>License status: <asp:Label ID="lblStatus" runat="server" /></p>
    <p>Until: <asp:Label ID="lblUntil" runat="server" /></p>
    <p>Licensed users: <asp:Label ID="lblSpUsers" runat="server" /></p>
</div>
