/*
 * Data transfer objects for a registration record: a Registration holds one User and a list of
 * Programs, and each Program carries an optional LiteRegistration plus a dictionary of Version
 * entries keyed by string. The XmlRoot and XmlElement attributes give Registration and User short
 * element names when they are XML-serialized. Version formats itself as "Major.Minor" and appends
 * " - Affiliate" when an affiliate is present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrinoTia.Model.DataTransferObjects
{
    public class LiteRegistration
    {
        public LiteRegistration()
        {
            // DateTime.MinValue is the same value as default(DateTime), so this assignment matches
            // what an unset field would hold anyway.
            ActivationLinkSend = DateTime.MinValue;
        }

        public Version Version { get; set; }
        public DateTime ActivationLinkSend { get; set; }
        public bool Activated { get; set; }
    }

    [XmlRoot("root")]
    public class Registration
    {
        [XmlElement("ui")]
        public User User { get; set; }
        [XmlElement("programs")]
        public List<Program> Programs { get; set; }

        public Registration()
        {
            // Both members are created here, so a newly constructed Registration never has a null
            // User or Programs list; XmlSerializer also uses this parameterless constructor before
            // it fills in the elements.
            Programs = new List<Program>();
            User = new User();
        }

        public override string ToString()
        {
            // Only the User is included; the program list does not appear in the text.
            return "RegistrationVo: User:" + User; 
        }

    }

    public class Program
    {
        public string AppId { get; set; }
        public string Name { get; set; }
        public LiteRegistration LiteRegistration { get; set; }
        public AbCommons.Collections.SerializableDictionary<string, Version> InstallationDates { get; set; }

        public Program()
        {
            InstallationDates = new AbCommons.Collections.SerializableDictionary<string, Version>();
        }
    }

    [XmlRoot("ui")]
    public class User
    {
        public User()
        {
            // Every new User gets a fresh GUID string. During XML deserialization this value is
            // replaced if an "abid" element is present.
            AbUserId = Guid.NewGuid().ToString();
        }

        [XmlElement("em")]
        public string Email { get; set; }
        [XmlElement("fn")]
        public string FirstName { get; set; }
        [XmlElement("ln")]
        public string LastName { get; set; }
        [XmlElement("abid")]
        public string AbUserId { get; set; }
        [XmlElement("token")]
        public string Token { get; set; }

        public override string ToString()
        {
            return "Email: " + Email + " FirstName: " + FirstName + " LastName: " + LastName + " AbUserId: " + AbUserId;
        }
    }

    public class Version
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public DateTime InstallationTime { get; set; }
        public string Affiliate { get; set; }
        public bool IsTracked { get; set; }

        /// <summary>
        /// Produces only the numeric part, for example Major 2 and Minor 5 give "2.5";
        /// InstallationTime, Affiliate and IsTracked are ignored.
        /// </summary>
        public string GetVersionString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(Major);
            sb.Append(".");
            sb.Append(Minor);
            return sb.ToString();
        }

        public override string ToString()
        {
            // An affiliate that is null, empty or only whitespace counts as absent; with Affiliate
            // "x" the result becomes "2.5 - x".
            if (string.IsNullOrWhiteSpace(Affiliate))
                return GetVersionString();

            var sb = new System.Text.StringBuilder();
            sb.Append(GetVersionString());
            sb.Append(" - ");
            sb.Append(Affiliate);
            return sb.ToString();
        }
    }
}
