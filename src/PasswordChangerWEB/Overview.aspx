<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Overview.aspx.cs" Inherits="PasswordChangerWEB.Overview" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title><asp:Literal ID="Literal1" runat="server" Text="<%$ Resources:GlobalResources, Overview_lblHeader %>" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblHeader" runat="server" Text="<%$ Resources:GlobalResources, Overview_lblHeader %>" /></h1>
        <p>
            <asp:Label ID="lblFirstname" runat="server" AssociatedControlID="txtFirstname" Text="<%$ Resources:GlobalResources, Overview_lblFirstname %>" />
            <asp:TextBox ID="txtFirstname" runat="server" ReadOnly="true" />
        </p>
        <p>
            <asp:Label ID="lblLastname" runat="server" AssociatedControlID="txtLastname" Text="<%$ Resources:GlobalResources, Overview_lblLastname %>" />
            <asp:TextBox ID="txtLastname" runat="server" ReadOnly="true" />
        </p>
        <p>
            <asp:Label ID="lblDaysBeforeExpire" runat="server" AssociatedControlID="txtDaysBeforeExpire" Text="<%$ Resources:GlobalResources, Overview_lblDaysBeforeExpire %>" />
            <asp:TextBox ID="txtDaysBeforeExpire" runat="server" ReadOnly="true" />
        </p>
        <p>
            <asp:Label ID="lblRecoveryAddress" runat="server" AssociatedControlID="txtRecoveryAddress" Text="<%$ Resources:GlobalResources, Overview_lblRecoveryAddress %>" />
            <asp:TextBox ID="txtRecoveryAddress" runat="server" />
            <asp:Button ID="btnRecoveryAddress" runat="server" Text="<%$ Resources:GlobalResources, Overview_btnRecoveryAddress %>" OnClick="btnRecoveryAddress_Click" />
        </p>
        <p>
            <asp:Label ID="lblChangePassword" runat="server" AssociatedControlID="btnChangePassword" Text="<%$ Resources:GlobalResources, Overview_lblChangePassword %>" />
            <asp:Button ID="btnChangePassword" runat="server" Text="<%$ Resources:GlobalResources, Overview_btnChangePassword %>" OnClick="btnChangePassword_Click" />
        </p>
        <p><asp:Label ID="lblResults" runat="server" /></p>
        <p><asp:Button ID="btnLogout" runat="server" Text="<%$ Resources:GlobalResources, Overview_btnLogout %>" OnClick="btnLogout_Click" /></p>
    </form>
</body>
</html>
