using System;
using System.Configuration;

namespace Ivy.Common.Framework.Configuration
{
    /// <summary>
    /// The configuration section an application declares under the name FrameworkIvyConfigSection;
    /// its SmtpMailServers collection holds the SMTP server entries, each found by its name.
    /// </summary>
    public class FrameworkIvyConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("SmtpMailServers")]
        public SmtpServerCollection SmtpMailServers
        {
            get { return (SmtpServerCollection)this["SmtpMailServers"]; }
        }
    }

    /// <summary>
    /// The SMTP server entries of the section, keyed by their name attribute.
    /// </summary>
    [ConfigurationCollection(typeof(SmtpServer))]
    public class SmtpServerCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Returns the entry with the given name, or null where no entry has that name.
        /// </summary>
        public new SmtpServer this[String pName]
        {
            get { return (SmtpServer)BaseGet(pName); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SmtpServer();
        }

        protected override Object GetElementKey(ConfigurationElement pElement)
        {
            return ((SmtpServer)pElement).Name;
        }
    }

    /// <summary>
    /// One SMTP server entry; every value is kept as the text of the attribute of the same name.
    /// </summary>
    public class SmtpServer : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        internal String Name
        {
            get { return (String)this["name"]; }
        }

        [ConfigurationProperty("SmtpHost")]
        public String SmtpHost
        {
            get { return (String)this["SmtpHost"]; }
        }

        [ConfigurationProperty("SmtpPort")]
        public String SmtpPort
        {
            get { return (String)this["SmtpPort"]; }
        }

        [ConfigurationProperty("SmtpAuthUserId")]
        public String SmtpAuthUserId
        {
            get { return (String)this["SmtpAuthUserId"]; }
        }

        [ConfigurationProperty("SmtpAuthUserPassword")]
        public String SmtpAuthUserPassword
        {
            get { return (String)this["SmtpAuthUserPassword"]; }
        }

        [ConfigurationProperty("IsPasswordEncrypted")]
        public String IsPasswordEncrypted
        {
            get { return (String)this["IsPasswordEncrypted"]; }
        }

        [ConfigurationProperty("IsHostSSLEnabled")]
        public String IsHostSSLEnabled
        {
            get { return (String)this["IsHostSSLEnabled"]; }
        }

        [ConfigurationProperty("IsUseDefaultCredentials")]
        public String IsUseDefaultCredentials
        {
            get { return (String)this["IsUseDefaultCredentials"]; }
        }
    }
}
