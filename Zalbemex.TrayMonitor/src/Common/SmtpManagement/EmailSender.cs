/*
 * Sends one HTML email through an SMTP host, logging in with the given username and password and
 * using the username as the sender address. The recipient string is split into separate addresses,
 * and the message and client are disposed even when sending throws.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Zalbemex.Common.SmtpManagement
{
    public class EmailSender
    {

        public static void SendHTMLmail(string host, string username, string password, string displayName, string recipients, string subject, string htmlBody)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = username;
            }

            MailMessage msg = new MailMessage();
            msg.From = new MailAddress(username, displayName);
            msg.IsBodyHtml = true;

            SmtpClient client = new SmtpClient();
            NetworkCredential basicAuthenticationInfo = new NetworkCredential(username, password);

            client.Host = host;
         
            
            client.UseDefaultCredentials = false;
            client.Credentials = basicAuthenticationInfo;

            string[] to = recipients.Split(new char[] {';', ','}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < to.Length; i++)
            {
                msg.To.Add(to[i]);
            }

            msg.Subject = subject;
            msg.Body = htmlBody;

            try
            {
                client.Send(msg);
            }
            finally
            {
                msg.Dispose();
                client.Dispose();
            }


        }
    }
}
