<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Integrations" Src="~/_controltemplates/15/MiriTia/IntegrationsPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Integrations ID="integrations" runat="server" />
</asp:Content>
