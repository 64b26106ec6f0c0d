<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.ConnectionsPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Connections</h1>
</div>
