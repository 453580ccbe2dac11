<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="PasswordChangerWEB.Login" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title><asp:Literal ID="Literal1" runat="server" Text="<%$ Resources:GlobalResources, Login_lblHeader %>" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblHeader" runat="server" Text="<%$ Resources:GlobalResources, Login_lblHeader %>" /></h1>
        <p>
            <asp:Label runat="server" AssociatedControlID="txtUser" Text="<%$ Resources:GlobalResources, Login_lblUsername %>" />
            <asp:TextBox ID="txtUser" runat="server" />
        </p>
        <p>
            <asp:Label runat="server" AssociatedControlID="txtCurrentPass" Text="<%$ Resources:GlobalResources, Login_lblCurrentPassword %>" />
            <asp:TextBox ID="txtCurrentPass" runat="server" TextMode="Password" />
        </p>
        <p><asp:Label ID="lblResults" runat="server" /></p>
        <p>
            <asp:Button ID="btnLogin" runat="server" Text="<%$ Resources:GlobalResources, Login_btnLogin %>" OnClick="btnLogin_Click" />
            <asp:Button ID="btnForgot" runat="server" Text="<%$ Resources:GlobalResources, Login_btnForgot %>" OnClick="btnForgot_Click" />
        </p>
    </form>
</body>
</html>
