/*
 * Checks the email helper against app configuration and two local netDumbster SMTP listeners. The
 * ports 25251 and 25252 match the default and "OtherSmtp" server entries in the config section.
 * The client tests cover entries read from config, clients built from explicit values, and
 * encrypted passwords. The address tests cover how the From, To, CC, Bcc and Reply-To lists are
 * filled. The send tests cover which server receives each message.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Ivy.Common.Framework.EmailUtility;
using netDumbster.smtp;
using Xunit;

namespace Ivy.Common.Framework.Tests
{
    public class EmailUtilityTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own utility
        /// object.
        /// </summary>
        private readonly EmailUtility.EmailUtility lEmailUtility = new EmailUtility.EmailUtility();

        /// <summary>
        /// Builds a message with one sender and one recipient, and a body made from its subject so
        /// a test can match what a listener received.
        /// </summary>
        private static MailMessage NewMessage(string pSubject)
        {
            MailMessage lMessage = new MailMessage();
            lMessage.From = new MailAddress("sender@example.com");
            lMessage.To.Add("to@example.com");
            lMessage.Subject = pSubject;
            lMessage.Body = "Body of " + pSubject;
            return lMessage;
        }

        [Fact]
        public void GetSmptClient_ReadsTheDefaultServerEntryFromTheConfigSection()
        {
            SmtpClient lClient = lEmailUtility.GetSmptClient();

            Assert.Equal("127.0.0.1", lClient.Host);
            Assert.Equal(25251, lClient.Port);
            NetworkCredential lCredential = (NetworkCredential)lClient.Credentials;
            Assert.Equal("tester", lCredential.UserName);
            Assert.Equal("secret", lCredential.Password);
        }

        [Fact]
        public void GetSmptClient_DecryptsAnEncryptedPassword()
        {
            // The password is protected with DPAPI at LocalMachine scope and Base64-encoded, so
            // the utility must reverse both steps with the same scope. The non-ASCII letter checks
            // that the UTF-8 round trip is exact.
            string lEncrypted = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("p@ss wörd"), null, DataProtectionScope.LocalMachine));

            // Only the fifth argument differs from the plain-password call in the next test, and
            // here the stored credential comes back decrypted.
            SmtpClient lClient = lEmailUtility.GetSmptClient("smtp.example.com", "587", "user", lEncrypted, true, false, false);

            Assert.Equal("p@ss wörd", ((NetworkCredential)lClient.Credentials).Password);
        }
    
        [Fact]
        public void GetSmptClient_ByEntryNameAndFromValues()
        {
            SmtpClient lNamed = lEmailUtility.GetSmptClient("OtherSmtp");
            // With the fifth flag false, the password is kept as given, and the sixth flag turns
            // on SSL.
            SmtpClient lFromValues = lEmailUtility.GetSmptClient("smtp.example.com", "587", "user", "plain", false, true, false);

            Assert.Equal(25252, lNamed.Port);
            // The "OtherSmtp" entry carries no user, so no credentials are set.
            Assert.Null(lNamed.Credentials);
            Assert.Equal("smtp.example.com", lFromValues.Host);
            Assert.Equal(587, lFromValues.Port);
            Assert.True(lFromValues.EnableSsl);
            Assert.Equal("plain", ((NetworkCredential)lFromValues.Credentials).Password);
        }

        [Fact]
        public void GetSmptClient_LeavesTheClientUnconfiguredForAnUnknownEntryOrAMissingValue()
        {
            // Neither an unknown entry name nor an empty password throws. Both return a client
            // whose Host was never set.
            Assert.True(String.IsNullOrEmpty(lEmailUtility.GetSmptClient("NoSuchServer").Host));
            Assert.True(String.IsNullOrEmpty(lEmailUtility.GetSmptClient("smtp.example.com", "587", "user", "", false, true, false).Host));
        }

        [Fact]
        public void AlertAddresses_ComeFromAppSettings()
        {
            MailMessage lMessage = new MailMessage();
            lEmailUtility.AddEmailRecepientForAdminGroupToMailMessage(lMessage);

            // Both addresses are read from appSettings. The admin-group helper puts them only in
            // Bcc, which leaves To empty.
            Assert.Equal(new[] { "admin1@example.com", "admin2@example.com" }, lEmailUtility.GetDefaultAlertMailAdresses());
            Assert.Equal("admin1@example.com,admin2@example.com", lEmailUtility.GetComaSeperatedDefaultAlertMailAddresses());
            Assert.Equal(new[] { "admin1@example.com", "admin2@example.com" }, lMessage.Bcc.Select(a => a.Address));
            Assert.Empty(lMessage.To);
        }

        [Fact]
        public void AddEmailSenderAddressToMailMessage_FromAppSettingsOrGivenAddress()
        {
            MailMessage lMessage = new MailMessage();

            lEmailUtility.AddEmailSenderAddressToMailMessage(lMessage);
            // The sender's address and display name both come from appSettings.
            Assert.Equal("\"Ivy Alerts\" <alerts@example.com>", lMessage.From.ToString());
            lEmailUtility.AddEmailSenderAddressToMailMessage(lMessage, "me@example.com");
            Assert.Equal("me@example.com", lMessage.From.ToString());
            lEmailUtility.AddEmailSenderAddressToMailMessage(lMessage, "me@example.com", "Me");
            Assert.Equal("\"Me\" <me@example.com>", lMessage.From.ToString());
            // An empty address leaves the previous sender in place, so the address set above still
            // stands.
            lEmailUtility.AddEmailSenderAddressToMailMessage(lMessage, "");
            Assert.Equal("me@example.com", lMessage.From.Address);
        }

        [Fact]
        public void AddEmailRecepientOrReplyAddressesToMailMessage_FillsTheListOfEachType()
        {
            MailMessage lMessage = new MailMessage();

            foreach (EmailAddressType lType in Enum.GetValues(typeof(EmailAddressType)))
            {
                // Each enum name is used as an address prefix. The empty entry between ";;" must
                // be skipped, which leaves exactly two addresses in each list, in their given
                // order.
                lEmailUtility.AddEmailRecepientOrReplyAddressesToMailMessage(lMessage, lType, lType + "1@example.com;;" + lType + "2@example.com");
            }

            Assert.Equal(new[] { "SendTo1@example.com", "SendTo2@example.com" }, lMessage.To.Select(a => a.Address));
            Assert.Equal(new[] { "SendCC1@example.com", "SendCC2@example.com" }, lMessage.CC.Select(a => a.Address));
            Assert.Equal(new[] { "SendBcc1@example.com", "SendBcc2@example.com" }, lMessage.Bcc.Select(a => a.Address));
            Assert.Equal(new[] { "ReplyTo1@example.com", "ReplyTo2@example.com" }, lMessage.ReplyToList.Select(a => a.Address));
        }

        [Fact]
        public void SendEmail_DeliversThroughTheDefaultANamedOrAGivenServer()
        {
            using (SimpleSmtpServer lDefaultServer = SimpleSmtpServer.Start(25251))
            using (SimpleSmtpServer lOtherServer = SimpleSmtpServer.Start(25252))
            {
                // Each call goes to a different server: the default entry on 25251, then the named
                // entry and a caller-built client, both on 25252.
                lEmailUtility.SendEmail(NewMessage("default"));
                lEmailUtility.SendEmail("OtherSmtp", NewMessage("named"));
                lEmailUtility.SendEmail(new SmtpClient("127.0.0.1", 25252), NewMessage("given"));

                SmtpMessage lReceived = lDefaultServer.ReceivedEmail.Single();
                Assert.Equal("default", lReceived.Subject);
                // The body is trimmed because the received body data can carry line breaks from
                // the SMTP transfer.
                Assert.Equal("Body of default", lReceived.MessageParts[0].BodyData.Trim());
                Assert.Equal("to@example.com", lReceived.ToAddresses.Single().Address);
                // The subjects are sorted because the test does not rely on the order in which the
                // listener stores messages.
                Assert.Equal(new[] { "given", "named" }, lOtherServer.ReceivedEmail.Select(m => m.Subject).OrderBy(t => t));
            }
        }

        [Fact]
        public void SendEmail_DoesNotSendAMessageWithoutSender()
        {
            using (SimpleSmtpServer lServer = SimpleSmtpServer.Start(25251))
            {
                MailMessage lMessage = NewMessage("no sender");
                // Without a sender, SendEmail must return without throwing and must send nothing.
                lMessage.From = null;

                lEmailUtility.SendEmail(lMessage);

                Assert.Equal(0, lServer.ReceivedEmailCount);
            }
        }
    }
}
