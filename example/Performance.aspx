<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Performance" Src="~/_controltemplates/15/MiriTia/PerformancePage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Performance ID="performance" runat="server" />
</asp:Content>
