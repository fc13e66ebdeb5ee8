using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Server
{
    /// <summary>
    /// Sends HTML mail from one account through its SMTP server (STARTTLS, the account's
    /// credentials). Manager builds one for each feedback, from the selected mail settings.
    /// </summary>
    public class MailAPI
    {
        private readonly SmtpClient smtp_client;
        private readonly string source_mail;
        private MailMessage mail;

        public MailAPI(string source_mail, string password, string smtp, int port)
        {
            this.source_mail = source_mail;
            smtp_client = new SmtpClient(smtp, port)
            {
                EnableSsl = true,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(source_mail, password)
            };
            mail = new MailMessage { From = new MailAddress(source_mail) };
        }

        /// <summary>
        /// Frees the current message with the files it holds open and starts an empty one.
        /// </summary>
        public void Release_mail()
        {
            mail.Dispose();
            mail = new MailMessage { From = new MailAddress(source_mail) };
        }

        /// <summary>
        /// Sends message as an HTML body in the given font and font size (in points) to every
        /// address, with the cc addresses and attached files when given. The attached files are
        /// released afterwards, so the caller can delete them. Throws on a bad address or a
        /// failed send.
        /// </summary>
        public void Send_Mail(List<string> mail_addresses, string subject, string message, List<string> cc_addresses, List<string> attached_files, string font, string font_size)
        {
            try
            {
                foreach (string address in mail_addresses) mail.To.Add(address);
                if (cc_addresses != null) foreach (string address in cc_addresses) mail.CC.Add(address);
                if (attached_files != null) foreach (string file in attached_files) mail.Attachments.Add(new Attachment(file));
                mail.Subject = subject;
                mail.IsBodyHtml = true;
                mail.Body = "<div style=\"font-family: " + font + "; font-size: " + font_size + "pt;\">" + message + "</div>";
                smtp_client.Send(mail);
            }
            finally
            {
                Release_mail();
            }
        }

        public static bool Is_valid_email(string email)
        {
            MailAddress address;
            return MailAddress.TryCreate(email, out address) && address.Address == email;
        }
    }
}
