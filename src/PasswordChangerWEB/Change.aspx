<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Change.aspx.cs" Inherits="PasswordChangerWEB.Change" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title><asp:Literal ID="Literal1" runat="server" Text="<%$ Resources:GlobalResources, Change_lblHeader %>" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblHeader" runat="server" Text="<%$ Resources:GlobalResources, Change_lblHeader %>" /></h1>
        <p>
            <asp:Label runat="server" AssociatedControlID="txtNewPass1" Text="<%$ Resources:GlobalResources, Change_lblNewPass1 %>" />
            <asp:TextBox ID="txtNewPass1" runat="server" TextMode="Password" />
        </p>
        <p>
            <asp:Label runat="server" AssociatedControlID="txtNewPass2" Text="<%$ Resources:GlobalResources, Change_lblNewPass2 %>" />
            <asp:TextBox ID="txtNewPass2" runat="server" TextMode="Password" />
        </p>
        <p>
            <% if (txtEmail.Visible) { %><%= GetGlobalResourceObject("GlobalResources", "Change_lblEmail") %><% } %>
            <asp:TextBox ID="txtEmail" runat="server" />
        </p>
        <p><asp:Label ID="lblResults" runat="server" /></p>
        <p>
            <asp:Button ID="btnChange" runat="server" Text="<%$ Resources:GlobalResources, Change_btnChange %>" OnClick="btnChange_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="<%$ Resources:GlobalResources, Change_btnCancel %>" OnClick="btnCancel_Click" />
        </p>
    </form>
</body>
</html>
