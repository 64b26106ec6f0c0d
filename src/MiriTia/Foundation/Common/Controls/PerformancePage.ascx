<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.PerformancePage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Performance</h1>
    <p>
        Cache refresh value: <asp:TextBox ID="txtBoxClearCacheDateStamp" runat="server" />
        <a id="btnClearCache" runat="server">Clear cache</a>
    </p>
    <p><asp:Label ID="lblResult" runat="server" /></p>
</div>
