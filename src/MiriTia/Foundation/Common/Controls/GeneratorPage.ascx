<%@ Control Language="C#" AutoEventWireup="true" Inherits="MiriTia.Foundation.Common.Controls.GeneratorPage" %>
<%@ Import Namespace="MiriTia.Foundation.Common.Helpers" %>
<div class="miritia-admin <%= MiriTiaUtilities.GetLocalDirectionFull() %> <%= MiriTiaUtilities.GetLocalDirection() %>">
    <h1>Generator</h1>
    <asp:Repeater ID="rptMiriTias" runat="server">
        <HeaderTemplate>
            <table>
                <tr><th>Name</th><th>Parsing name</th><th>Definition</th><th>Type</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr id="spTableRow" runat="server">
                    <td runat="server"><asp:Label ID="lblName" runat="server" /></td>
                    <td runat="server"><asp:Label ID="lblParsingName" runat="server" /></td>
                    <td runat="server"><asp:Label ID="lblHtmlDefinition" runat="server" /></td>
                    <td runat="server"><asp:Label ID="lblType" runat="server" /></td>
                    <td runat="server">
                        <asp:HiddenField ID="hdMiriTiaId" runat="server" />
                        <asp:Button ID="btnEdit" runat="server" CommandName="MiriTiaEdit" Text="Edit" />
                        <asp:Button ID="btnDelete" runat="server" CommandName="MiriTiaDelete" Text="Delete" />
                    </td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
                <tr id="tableFooterNoData" runat="server" visible="false">
                    <td runat="server" colspan="5">No MiriTias defined yet.</td>
                </tr>
            </table>
        </FooterTemplate>
    </asp:Repeater>

    <h2><asp:Label ID="lblAddMiriTiaHeader" runat="server" Text="Add MiriTia" /></h2>
    <div id="divSuccessNotification" runat="server"><asp:Label ID="lblSuccessNotification" runat="server" /></div>
    <div id="divErrorNotification" runat="server"><asp:Label ID="lblErrorNotification" runat="server" /></div>
    <div id="divOverrideNotification" runat="server"><asp:Label ID="lblOverrideNotification" runat="server" /></div>
    <p>Name: <asp:TextBox ID="txtBoxMiriTiaName" runat="server" /></p>
    <p>Definition: <asp:TextBox ID="txtBoxMiriTiaCode" runat="server" TextMode="MultiLine" /></p>
    <p>Type:
        <asp:DropDownList ID="ddlMiriTiaType" runat="server">
            <asp:ListItem Value="MiriTia">MiriTia</asp:ListItem>
        </asp:DropDownList>
    </p>
    <p><asp:CheckBox ID="chbShowInRibbon" runat="server" Text="Show in ribbon" /></p>
    <p>
        <asp:Button ID="btnSubmit" runat="server" Text="Save" />
        <asp:HyperLink ID="lnkCancel" runat="server" Text="Cancel" />
    </p>

    <h2>Import and export</h2>
    <div id="divImportNotifications" runat="server">
        <div id="divImportSuccessNotification" runat="server">MiriTias imported.</div>
        <div id="divImportErrorNotification" runat="server"><asp:Label ID="lblImportErrorNotification" runat="server" /></div>
        <div id="divImportInfoNotification" runat="server"><asp:Label ID="lblImportInfoNotification" runat="server" /></div>
    </div>
    <p>
        <asp:FileUpload ID="fileSettings" runat="server" />
        <asp:Button ID="btnImport" runat="server" Text="Import" />
        <asp:Button ID="btnExport" runat="server" Text="Export" />
    </p>
</div>
