<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Setup.aspx.cs" Inherits="PasswordChangerWEB.Setup" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Setup</title>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td><asp:Label ID="lblDomain" runat="server" AssociatedControlID="txtDomain" Text="Domain:" /></td><td><asp:TextBox ID="txtDomain" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDomainSearchString" runat="server" AssociatedControlID="txtDomainSearchString" Text="Domain search string:" /></td><td><asp:TextBox ID="txtDomainSearchString" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDomainUsername" runat="server" AssociatedControlID="txtDomainUsername" Text="Domain user name:" /></td><td><asp:TextBox ID="txtDomainUsername" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblUseSSL" runat="server" AssociatedControlID="chbUseSSL" Text="Use SSL:" /></td><td><asp:CheckBox ID="chbUseSSL" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDomainPassword" runat="server" AssociatedControlID="txtDomainPassword" Text="Domain password:" /></td><td><asp:TextBox ID="txtDomainPassword" runat="server" TextMode="Password" /></td></tr>
            <tr><td><asp:Label ID="lblPasswordExpiresInDays" runat="server" AssociatedControlID="txtPasswordExpiresInDays" Text="Password expires in days:" /></td><td><asp:TextBox ID="txtPasswordExpiresInDays" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblResetKeyTimeout" runat="server" AssociatedControlID="txtResetKeyTimeout" Text="Reset key timeout (minutes):" /></td><td><asp:TextBox ID="txtResetKeyTimeout" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSessionTimeout" runat="server" AssociatedControlID="txtSessionTimeout" Text="Session timeout (minutes):" /></td><td><asp:TextBox ID="txtSessionTimeout" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblForceResetEmail" runat="server" AssociatedControlID="chbForceResetEmail" Text="Force recovery e-mail address:" /></td><td><asp:CheckBox ID="chbForceResetEmail" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDisplayUserPasswords" runat="server" AssociatedControlID="chbDisplayUserPasswords" Text="Display user passwords in debug logging:" /></td><td><asp:CheckBox ID="chbDisplayUserPasswords" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSmtpHost" runat="server" AssociatedControlID="txtSmtpHost" Text="SMTP host:" /></td><td><asp:TextBox ID="txtSmtpHost" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSmtpPort" runat="server" AssociatedControlID="txtSmtpPort" Text="SMTP port:" /></td><td><asp:TextBox ID="txtSmtpPort" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSMTPSSL" runat="server" AssociatedControlID="chbSMTPSSL" Text="SMTP SSL:" /></td><td><asp:CheckBox ID="chbSMTPSSL" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSmtpUser" runat="server" AssociatedControlID="txtSmtpUser" Text="SMTP user:" /></td><td><asp:TextBox ID="txtSmtpUser" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSmtpPass" runat="server" AssociatedControlID="txtSmtpPass" Text="SMTP password:" /></td><td><asp:TextBox ID="txtSmtpPass" runat="server" TextMode="Password" /></td></tr>
            <tr><td><asp:Label ID="lblRecoveryMailFromAddress" runat="server" AssociatedControlID="txtRecoveryMailFromAddress" Text="Recovery mail from address:" /></td><td><asp:TextBox ID="txtRecoveryMailFromAddress" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblBlacklistedDomains" runat="server" AssociatedControlID="txtBlacklistedDomains" Text="Blacklisted domains (comma separated):" /></td><td><asp:TextBox ID="txtBlacklistedDomains" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDatabaseServer" runat="server" AssociatedControlID="txtDatabaseServer" Text="Database server:" /></td><td><asp:TextBox ID="txtDatabaseServer" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDatabaseName" runat="server" AssociatedControlID="txtDatabaseName" Text="Database name:" /></td><td><asp:TextBox ID="txtDatabaseName" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDatabaseUser" runat="server" AssociatedControlID="txtDatabaseUser" Text="Database user:" /></td><td><asp:TextBox ID="txtDatabaseUser" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblDatabasePassword" runat="server" AssociatedControlID="txtDatabasePassword" Text="Database password:" /></td><td><asp:TextBox ID="txtDatabasePassword" runat="server" TextMode="Password" /></td></tr>
        </table>
        <p><asp:Label ID="lblResults" runat="server" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" /></p>
    </form>
</body>
</html>
