/*
 * Sends one two-part mail from the configured sender address through the configured SMTP host and
 * port, with SSL taken from SMTPSSL and a login added only when SmtpUser is set.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;

namespace PasswordChanger
{
    public class EmailHelper
    {
        //Sends one mail with a text and an HTML body through the configured SMTP server
        public void SendRecoveryEmail(string To, string BodyHTML, string BodyTXT, string Subject)
        {
            using (MailMessage message = new MailMessage(Config.RecoveryMailFromAddress, To))
            using (SmtpClient client = new SmtpClient(Config.SmtpHost, Config.SmtpPort))
            {
                message.Subject = Subject;
                message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(BodyTXT, null, MediaTypeNames.Text.Plain));
                // Multipart/alternative lists parts from plainest to richest, and clients show the
                // last part they can render, so the HTML view must come after the text view.
                message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(BodyHTML, null, MediaTypeNames.Text.Html));

                client.EnableSsl = Config.SMTPSSL;
                if (!String.IsNullOrEmpty(Config.SmtpUser))
                {
                    client.Credentials = new NetworkCredential(Config.SmtpUser, Config.SmtpPass);
                }
                client.Send(message);
            }
        }
    }
}
