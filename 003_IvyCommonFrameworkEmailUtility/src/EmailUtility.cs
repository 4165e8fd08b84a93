/*
 * Builds SmtpClient objects, fills the sender and address lists of a caller's MailMessage, and
 * sends it. A client's server details come from a named server entry in the
 * FrameworkIvyConfigSection, or from arguments passed in. Sender and alert addresses come from
 * appSettings or from semicolon-separated strings. The SendEmail overloads without a client ask
 * GetSmptClient for one, pass it to the overload that sends, and dispose it afterwards. The caller
 * must set From before sending, because a message with no From is quietly not sent.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Configuration;
using Ivy.Common.Framework.Configuration;
using Ivy.Common.Framework.GeneralUtility;

namespace Ivy.Common.Framework.EmailUtility
{
    #region Enum

    /// <summary>
    /// The value picks which MailMessage collection AddEmailRecepientOrReplyAddressesToMailMessage
    /// adds to.
    /// </summary>
    public enum EmailAddressType
    {
        SendTo = 0,
        SendCC = 1,
        SendBcc = 2,
        ReplyTo = 3,
    }

    #endregion

    /// <summary>
    /// Keeps no state between calls, since every method that reads appSettings creates its own
    /// AppSettingsReader.
    /// </summary>
    public class EmailUtility
    {
        #region Configuration Related
        /// <summary>
        /// Name of the custom configuration section that holds the SmtpMailServers entries.
        /// </summary>
        private const string _FrameworkIvyConfigSection = "FrameworkIvyConfigSection";
        /// <summary>
        /// The appSettings value under this key is not a host but the name of an entry in
        /// SmtpMailServers.
        /// </summary>
        private const string _DefaultSmtpServer = "DefaultSmtpServer";
        private const string _AlertSenderDefaultEmail = "AlertSenderDefaultEmail";
        private const string _AlertsenderDefaultDisplayName = "AlertsenderDefaultDisplayName";
        /// <summary>
        /// Its value is a semicolon-separated list of addresses, read by three of the methods
        /// below.
        /// </summary>
        private const string _AlertReceiverDefaultEmails = "AlertReceiverDefaultEmails";
        #endregion

        #region Data Members

        MailMessage _MailMessage;

        #endregion Data Members

        #region Smtp Client
        public SmtpClient GetSmptClient()
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();


            String DefaultSmtpServerPrefixString = appSettingsReader.GetValue(_DefaultSmtpServer, typeof(System.String)).ToString();
            // A missing section makes the cast yield null, so the indexer access throws
            // NullReferenceException.
            SmtpServer lSmtpServerConfiguration = ((FrameworkIvyConfigSection)ConfigurationManager.GetSection(_FrameworkIvyConfigSection)).SmtpMailServers[DefaultSmtpServerPrefixString];

            return CreateSmtpClientInstance(lSmtpServerConfiguration);
        }

        public SmtpClient GetSmptClient(string AppSettingsConfigKeyForSmtpServer)
        {
            // The argument is used directly as the SmtpMailServers entry name, with no appSettings
            // lookup first.
            SmtpServer lSmtpServerConfiguration = ((FrameworkIvyConfigSection)ConfigurationManager.GetSection(_FrameworkIvyConfigSection)).SmtpMailServers[AppSettingsConfigKeyForSmtpServer];

            return CreateSmtpClientInstance(lSmtpServerConfiguration);
        }

        public SmtpClient GetSmptClient(string smtpHost, string smtpPort, string smtpUserId, string smtpUserPassword, bool isPasswordEncrypted, bool isSSLEnabled, bool isUseDefaultCredentials)
        {
            SmtpClient lSmtpClient = new SmtpClient();

            // If any one of the four strings is null or empty, the new client is returned with
            // none of these settings applied.
            if ((!String.IsNullOrEmpty(smtpHost)) && (!String.IsNullOrEmpty(smtpPort)) && (!String.IsNullOrEmpty(smtpUserId)) && (!String.IsNullOrEmpty(smtpUserPassword)))
            {
                lSmtpClient.Host = smtpHost;
                // For example, "587" gives port 587; text that is not a number makes int.Parse
                // throw FormatException.
                lSmtpClient.Port = int.Parse(smtpPort);

                lSmtpClient.UseDefaultCredentials = isUseDefaultCredentials;

                if (isPasswordEncrypted)
                {
                    // When the flag says so, the password is decrypted before it goes into the
                    // credential, so the caller passes the stored encrypted form.
                    lSmtpClient.Credentials = new NetworkCredential(smtpUserId, StringUtility.DecryptString(smtpUserPassword));
                }
                else
                {
                    lSmtpClient.Credentials = new NetworkCredential(smtpUserId, smtpUserPassword);
                }

                lSmtpClient.EnableSsl = isSSLEnabled;
            }

            return lSmtpClient;
        }

        #endregion Smtp Client


        #region Email Utility Methods
        public string[] GetDefaultAlertMailAdresses()
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();
            string lMailAddessSemiColonSepeared = appSettingsReader.GetValue(_AlertReceiverDefaultEmails, typeof(System.String)).ToString();

            return lMailAddessSemiColonSepeared.Split(';');
        }


        public string GetComaSeperatedDefaultAlertMailAddresses()
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();
            return appSettingsReader.GetValue(_AlertReceiverDefaultEmails, typeof(System.String)).ToString().Replace(';', ',');
        }


        public void AddEmailSenderAddressToMailMessage(MailMessage mailMessageObject)
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();

            String EmailAddress = appSettingsReader.GetValue(_AlertSenderDefaultEmail, typeof(System.String)).ToString();
            String EmailDisplayName = appSettingsReader.GetValue(_AlertsenderDefaultDisplayName, typeof(System.String)).ToString();

            // Trimming here means a value of only spaces leaves From unchanged, but a non-blank
            // address is used untrimmed.
            if (!String.IsNullOrEmpty(EmailAddress.Trim()))
            {
                mailMessageObject.From = new MailAddress(EmailAddress, EmailDisplayName);
            }
        }

        public void AddEmailSenderAddressToMailMessage(MailMessage mailMessageObject, string emailAddress)
        {
            // A null or empty address leaves any earlier From in place rather than clearing it.
            if (!String.IsNullOrEmpty(emailAddress))
            {
                mailMessageObject.From = new MailAddress(emailAddress);
            }
        }

        public void AddEmailSenderAddressToMailMessage(MailMessage mailMessageObject, string emailAddress, string emailDisplayName)
        {
            if (!String.IsNullOrEmpty(emailAddress))
            {
                mailMessageObject.From = new MailAddress(emailAddress, emailDisplayName);
            }
        }


        public void AddEmailRecepientOrReplyAddressesToMailMessage(MailMessage mailMessageObject, EmailAddressType emailAddressType, string semicolonSeperatedEmailAddresses)
        {
            string[] lMailAddressArray = semicolonSeperatedEmailAddresses.Split(';');

            foreach (string mailAddress in lMailAddressArray)
            {
                if (!String.IsNullOrEmpty(mailAddress))
                {
                    // Each of the four checks tests a different value, so each address goes into
                    // at most one collection; a number outside the enum adds nothing.
                    if (emailAddressType == EmailAddressType.SendTo)
                    {
                        // Pieces are passed on as they are, so a space after a semicolon stays
                        // part of that address string.
                        mailMessageObject.To.Add(mailAddress);
                    }
                    if (emailAddressType == EmailAddressType.SendCC)
                    {
                        mailMessageObject.CC.Add(mailAddress);
                    }
                    if (emailAddressType == EmailAddressType.SendBcc)
                    {
                        mailMessageObject.Bcc.Add(mailAddress);
                    }
                    if (emailAddressType == EmailAddressType.ReplyTo)
                    {
                        mailMessageObject.ReplyToList.Add(mailAddress);
                    }
                }
            }
        }

        public void AddEmailRecepientForAdminGroupToMailMessage(MailMessage mailMessageObject)
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();
            // Reads the same key as GetDefaultAlertMailAdresses, but adds the addresses straight
            // to the message.
            string lMailAddessSemiColonSepeared = appSettingsReader.GetValue(_AlertReceiverDefaultEmails, typeof(System.String)).ToString();
            string[] lMailAddressArray = lMailAddessSemiColonSepeared.Split(';');

            foreach (string mailAddress in lMailAddressArray)
            {
                if (!String.IsNullOrEmpty(mailAddress))
                {
                    // The admin group goes into Bcc, so other recipients do not see these
                    // addresses.
                    mailMessageObject.Bcc.Add(mailAddress);
                }
            }
        }

        #endregion Email Utility Methods

        #region Email Sender Methods
        public void SendEmail(MailMessage mailMessageObject)
        {
            // The using block disposes the client from configuration once the send returns or
            // throws.
            using (SmtpClient lSmtpClient = GetSmptClient()) { SendEmail(lSmtpClient, mailMessageObject); }
        }

        public void SendEmail(string AppSettingsConfigKeyForSmtpServer, MailMessage mailMessageObject)
        {
            // The argument is the SmtpMailServers entry name, the same as for the one-argument
            // GetSmptClient.
            using (SmtpClient lSmtpClient = GetSmptClient(AppSettingsConfigKeyForSmtpServer)) { SendEmail(lSmtpClient, mailMessageObject); }
        }

        public void SendEmail(SmtpClient smtpClientObject, MailMessage mailMessageObject)
        {
            // Only the From check can turn a send into a silent no-op; then no exception is raised
            // and nothing is sent.
            if (mailMessageObject.From != null && mailMessageObject.To != null && mailMessageObject.CC != null && mailMessageObject.Bcc != null)
                smtpClientObject.Send(mailMessageObject);
        }
        #endregion Email Sender Methods


        #region Smtp Helper Method
        private SmtpClient CreateSmtpClientInstance(SmtpServer pSmtpServerConfiguration)
        {
            SmtpClient lSmtpClient = new SmtpClient();
            // A null entry, or a missing host or port, gives back an unconfigured client.
            if ((pSmtpServerConfiguration != null) && (!string.IsNullOrEmpty(pSmtpServerConfiguration.SmtpHost)) && (!string.IsNullOrEmpty(pSmtpServerConfiguration.SmtpPort)))
            {
                lSmtpClient.Host = pSmtpServerConfiguration.SmtpHost;
                lSmtpClient.Port = int.Parse(pSmtpServerConfiguration.SmtpPort);
                lSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // The text must be "true" or "false", in any letter case; anything else, including
                // a missing value, makes bool.Parse throw.
                lSmtpClient.UseDefaultCredentials = bool.Parse(pSmtpServerConfiguration.IsUseDefaultCredentials);

                // Credentials and SSL are applied only when user ID, password and the SSL flag are
                // all present; otherwise EnableSsl keeps its default.
                if ((!string.IsNullOrEmpty(pSmtpServerConfiguration.SmtpAuthUserId)) && (!string.IsNullOrEmpty(pSmtpServerConfiguration.SmtpAuthUserPassword)) && (!string.IsNullOrEmpty(pSmtpServerConfiguration.IsHostSSLEnabled)))
                {
                    // A missing IsPasswordEncrypted value is treated as a plain-text password, the
                    // same as "false".
                    if (!string.IsNullOrEmpty(pSmtpServerConfiguration.IsPasswordEncrypted))
                    {
                        if (bool.Parse(pSmtpServerConfiguration.IsPasswordEncrypted))
                        {
                            lSmtpClient.Credentials = new NetworkCredential(pSmtpServerConfiguration.SmtpAuthUserId, StringUtility.DecryptString(pSmtpServerConfiguration.SmtpAuthUserPassword));
                        }
                        else
                        {
                            lSmtpClient.Credentials = new NetworkCredential(pSmtpServerConfiguration.SmtpAuthUserId, pSmtpServerConfiguration.SmtpAuthUserPassword);
                        }
                    }
                    else
                    {
                        lSmtpClient.Credentials = new NetworkCredential(pSmtpServerConfiguration.SmtpAuthUserId, pSmtpServerConfiguration.SmtpAuthUserPassword);
                    }

                    // This is only reached inside the credentials block, so SSL cannot be turned
                    // on for an entry without a user ID and password.
                    lSmtpClient.EnableSsl = bool.Parse(pSmtpServerConfiguration.IsHostSSLEnabled);
                }
            }

            return lSmtpClient;
        }
        #endregion
    }
}
