using System;
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// Sends mail through an SMTP server.
    /// </summary>
    public class MailAPI
    {
        public MailAPI(string source_mail, string password, string smtp, int port)
        {
            throw new NotImplementedException("#10");
        }

        public void Release_mail()
        {
            throw new NotImplementedException("#10");
        }

        public void Send_Mail(List<string> mail_addresses, string subject, string message, List<string> cc_addresses, List<string> attached_files, string font, string font_size)
        {
            throw new NotImplementedException("#10");
        }

        public static bool Is_valid_email(string email)
        {
            throw new NotImplementedException("#10");
        }
    }
}
