/*
 * Runs mail tests against a local SMTP server process started once per test class. SmtpStandIn
 * picks a free loopback port and launches the shell script with that port, a temp folder and the
 * host name. It polls until the port accepts connections, then accepts only the certificate whose
 * thumbprint matches cert.pem in that folder. MailTests saves Manager's network flag, mail
 * configuration and feedback MailAPI, then installs one configuration row per feedback type
 * pointing at that port; Dispose restores the saved values after each test. Each test sends
 * through Manager and reads back the raw files in the folder's mail/new directory, matched by a
 * unique subject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Starts the SMTP stand-in (stubs/servers/smtp.sh) on a free loopback port and trusts its
    /// certificate in this process, as the workshop PC trusts its mail server's.
    /// </summary>
    public sealed class SmtpStandIn : IDisposable
    {
        /// <summary>
        /// Used as the Smtp column of every configuration row and passed to the script. The
        /// certificate callback below decides by thumbprint alone and ignores its errors argument,
        /// so this name is not compared with the certificate.
        /// </summary>
        public const string HOST = "smtp.synodor.example";
        public readonly int Port;
        /// <summary>
        /// A new temporary directory per fixture. The script receives it as an argument, cert.pem
        /// and mail/new are read from it, and Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("smtp").FullName;
        private readonly Process server;

        public SmtpStandIn()
        {
            // Binding port 0 lets the operating system choose a free port. The listener is stopped
            // at once so the script can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string root = RobotStandIn.Repository_folder();
            // The arguments are the script path, the port, the folder and the host, in that order.
            // Process.Start returns without waiting, so readiness is polled next.
            server = Process.Start("bash", new[] { Path.Combine(root, "stubs/servers/smtp.sh"), Port.ToString(), folder, HOST });
            // Tries up to 100 times at 100 ms intervals, about 10 s in all. The loop ends without
            // error if the port never opens, so a server that fails to start shows up in the steps
            // after it.
            for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);

            // Read only after the polling, so the script has had time to write cert.pem. The
            // thumbprint is the only value the callback compares.
            string thumbprint = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(folder, "cert.pem")).Thumbprint;
#pragma warning disable SYSLIB0014 // SmtpClient validates its STARTTLS certificate through ServicePointManager.
            // ServicePointManager is process-wide, so while the fixture lives every validation
            // routed through it accepts exactly this certificate, whatever chain or name errors
            // are reported.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                new X509Certificate2(certificate).Thumbprint == thumbprint;
#pragma warning restore SYSLIB0014
        }

        private bool Listening()
        {
            // A completed TCP connect counts as listening, and the client is disposed at once. A
            // refused connection raises SocketException, which means not ready yet.
            try { using (new TcpClient("127.0.0.1", Port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// The raw messages received so far whose subject contains subject.
        /// </summary>
        public List<string> Messages(string subject)
        {
            // Each received message is read as one file in mail/new. Until the first message
            // arrives the directory may not exist, which gives an empty list.
            string received = Path.Combine(folder, "mail", "new");
            if (!Directory.Exists(received)) return new List<string>();
            // A plain substring test on the raw text, so the tests put a GUID in each subject to
            // keep messages from other tests out.
            return Directory.GetFiles(received).Select(File.ReadAllText).Where(mail => mail.Contains("Subject: " + subject)).ToList();
        }

        public void Dispose()
        {
#pragma warning disable SYSLIB0014
            // Cleared before the server stops, so later code in the process no longer checks
            // certificates against this thumbprint.
            ServicePointManager.ServerCertificateValidationCallback = null;
#pragma warning restore SYSLIB0014
            // Kill(true) also ends the processes bash started. WaitForExit keeps the folder from
            // being deleted while something still writes to it.
            server.Kill(true);
            server.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Feedback mail through the Mail Configuration rows, Send_mail and the e-mail address check.
    /// </summary>
    public class MailTests : IClassFixture<SmtpStandIn>, IDisposable
    {
        private const string APP = "Mail test";
        private readonly SmtpStandIn smtp;
        /// <summary>
        /// These three values are read when the instance is built, before the constructor changes
        /// them, and Dispose writes them back.
        /// </summary>
        private readonly bool network_connection = Manager.Network_connection;
        private readonly List<GlobalVariables.MailConfigurationType> mails_configuration = Manager.Mails_configuration;
        private readonly MailAPI send_feedback_mail_api = Manager.Send_feedback_mail_api;

        public MailTests(SmtpStandIn smtp)
        {
            this.smtp = smtp;
            // APP is also the Application Type of every row built below.
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, APP, "1");
            // The feedback MailAPI is built once, from the first feedback's row.
            Manager.Send_feedback_mail_api = null;
            // Forced online here; the failure theory sets it false for its offline case.
            Manager.Network_connection = true;
            DataTable table = new DataTable();
            // Columns added by name alone default to string, so only Feedback Type, Port and Max
            // Size are int.
            foreach (string column in new[] { "Application Type", "Source Mail", "Password", "Smtp", "Mail Adresses" }) table.Columns.Add(column);
            table.Columns.Add("Feedback Type", typeof(int));
            table.Columns.Add("Port", typeof(int));
            table.Columns.Add("Max Size", typeof(int));
            // The None row carries a bad address.
            foreach (GlobalVariables.MailFeedbackType type in Enum.GetValues<GlobalVariables.MailFeedbackType>())
                table.Rows.Add(APP, "feedback@synodor.example", "<mail-password>", SmtpStandIn.HOST,
                               type == GlobalVariables.MailFeedbackType.None ? "service@synodor.example,not an address" : type + "@synodor.example,service@synodor.example",
                               (int)type, smtp.Port, 5000000);
            // One row per MailFeedbackType value, each with the server port and a Max Size of
            // 5000000. For Bug_report, for example, the recipients are the Bug_report address and
            // the service address, the pair the tests look for in X-RcptTo.
            Manager.Get_mail_configurations(table);
        }

        public void Dispose()
        {
            // xUnit builds a new MailTests instance for each test, so this restore runs after
            // every test and keeps the rows and flags from leaking.
            Manager.Network_connection = network_connection;
            Manager.Mails_configuration = mails_configuration;
            Manager.Send_feedback_mail_api = send_feedback_mail_api;
        }

        private SendFeedbackResponseEvent Send_feedback(string subject, bool attach_logs, string type)
        {
            // The log is opened before Send_Feedback, so a response published during that call is
            // captured by the Wait below.
            using (EventLog log = new EventLog())
            {
                Manager.Send_Feedback(subject, "The mower <b>stops</b>", attach_logs, type);
                return log.Wait<SendFeedbackResponseEvent>();
            }
        }

        [Fact]
        public void Feedback_with_logs_arrives_with_the_zip_and_system_view_attached()
        {
            // A device is added before sending, and the mail is then expected to carry both the
            // zipped logs and system_view.txt.
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot);
            string subject = "Logs " + Guid.NewGuid();

            SendFeedbackResponseEvent answer = Send_feedback(subject, true, "Bug_report");

            Assert.True(answer.Success, answer.Message);
            string mail = Assert.Single(smtp.Messages(subject));
            // The stored message lists the recipients from the Bug_report row in this header, in
            // row order.
            Assert.Contains("X-RcptTo: Bug_report@synodor.example, service@synodor.example", mail);
            Assert.Contains("zip temp.zip\"", mail);
            // It holds the log files
            string zip_attached = Regex.Match(mail.Substring(mail.LastIndexOf("zip temp.zip\"")), @"\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Groups[1].Value;
            // The regex takes the text after the last zip attachment header. The first blank line
            // ends the part's headers, and the base64 lines after it are the body.
            // Convert.FromBase64String skips the embedded line breaks.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(zip_attached))))
                Assert.NotEmpty(zip.Entries);
            Assert.Contains("system_view.txt\"", mail);
            // The temporary system_view.txt must not remain after the send.
            Assert.False(File.Exists(Manager.Application_local_folder_path + @"Temp\system_view.txt"));
        }

        [Fact]
        public void Feedback_goes_to_the_recipients_of_its_type()
        {
            string subject = "Comments " + Guid.NewGuid();

            Assert.True(Send_feedback(subject, false, "Comments").Success);

            string mail = Assert.Single(smtp.Messages(subject));
            Assert.Contains("X-RcptTo: Comments@synodor.example, service@synodor.example", mail);
            Assert.Contains("X-MailFrom: feedback@synodor.example", mail);
            // With attach_logs false, no attachment part may be present.
            Assert.DoesNotContain("Content-Disposition: attachment", mail);
        }

        [Theory]
        [InlineData(false, "Comments", "Please Make Sure Your PC is Connected to the Internet.")]
        [InlineData(true, "Praise", "Praise")]
        [InlineData(true, "None", "e-mail address")]
        public void Feedback_that_cannot_go_is_answered_with_failure_and_not_sent(bool online, string type, string reason)
        {
            // Case 1: offline, expects the connection message. Case 2: Praise, expects the message
            // to name the type. Case 3: None, expects an e-mail address complaint from the bad
            // address in its row.
            Manager.Network_connection = online;
            string subject = "Failed " + Guid.NewGuid();

            SendFeedbackResponseEvent answer = Send_feedback(subject, false, type);

            Assert.False(answer.Success);
            Assert.Contains(reason, answer.Message);
            // A refused feedback must leave no message with this subject on the server.
            Assert.Empty(smtp.Messages(subject));
        }

        [Fact]
        public void Send_mail_delivers_to_recipients_and_cc_with_the_files()
        {
            // Send_mail takes its own MailAPI, separate from the configuration rows and from the
            // feedback MailAPI.
            MailAPI mail_api = new MailAPI("robotest@synodor.example", "<mail-password>", SmtpStandIn.HOST, smtp.Port);
            string file = Path.Combine(Directory.CreateTempSubdirectory("mail").FullName, "report.txt");
            File.WriteAllText(file, "report");
            string subject = "Report " + Guid.NewGuid();

            // Arguments in order: recipients, subject, body, Cc list, attachment paths.
            Manager.Send_mail(mail_api, new List<string> { "lab@synodor.example" }, subject, "Done",
                              new List<string> { "boss@synodor.example" }, new List<string> { file });

            string mail = Assert.Single(smtp.Messages(subject));
            // The Cc address comes after the To address in the recipient header, and it also
            // appears in its own Cc header.
            Assert.Contains("X-RcptTo: lab@synodor.example, boss@synodor.example", mail);
            Assert.Contains("Cc: boss@synodor.example", mail);
            Assert.Contains("name=report.txt", mail);
            // Checks for the styling Send_mail puts around the body text.
            Assert.Contains("font-size: 30pt", mail);
            File.Delete(file);
        }

        [Theory]
        [InlineData("service@synodor.example", true)]
        [InlineData("service.synodor.example", false)]
        [InlineData("Service <service@synodor.example>", false)]
        public void Email_address_is_checked(string email, bool valid)
        {
            // The display-name form is rejected, so only a bare address passes.
            Assert.Equal(valid, Manager.Validate_Email_address(email));
        }
    }
}
