<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Dashboard" Src="~/_controltemplates/15/MiriTia/DashboardPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Dashboard ID="dashboard" runat="server" />
</asp:Content>
