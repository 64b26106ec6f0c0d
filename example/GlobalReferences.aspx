<%@ Page Language="C#" %>
<%@ Register TagPrefix="MiriTia" TagName="GlobalReferences" Src="~/_controltemplates/15/MiriTia/GlobalReferences.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MiriTia global references</title>
    <MiriTia:GlobalReferences ID="globalReferences" runat="server" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <p>This page carries the page-head script definitions.</p>
    </form>
</body>
</html>
