<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Connections" Src="~/_controltemplates/15/MiriTia/ConnectionsPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Connections ID="connections" runat="server" />
</asp:Content>
