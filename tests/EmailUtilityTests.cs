using System;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Ivy.Common.Framework.Tests
{
    public class EmailUtilityTests
    {
        private readonly EmailUtility.EmailUtility lEmailUtility = new EmailUtility.EmailUtility();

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
            string lEncrypted = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("p@ss wörd"), null, DataProtectionScope.LocalMachine));

            SmtpClient lClient = lEmailUtility.GetSmptClient("smtp.example.com", "587", "user", lEncrypted, true, false, false);

            Assert.Equal("p@ss wörd", ((NetworkCredential)lClient.Credentials).Password);
        }
    }
}
