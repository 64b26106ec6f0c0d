<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register TagPrefix="MiriTia" TagName="Generator" Src="~/_controltemplates/15/MiriTia/GeneratorPage.ascx" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <MiriTia:Generator ID="generator" runat="server" />
</asp:Content>
