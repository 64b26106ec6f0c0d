<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Licensing" Src="~/_controltemplates/15/MiriTia/LicensingPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Licensing ID="licensing" runat="server" />
</asp:Content>
