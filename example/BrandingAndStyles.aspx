<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="BrandingAndStyles" Src="~/_controltemplates/15/MiriTia/BrandingAndStylesPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:BrandingAndStyles ID="branding" runat="server" />
</asp:Content>
