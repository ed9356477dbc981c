/*
 * A serializable holder for a login, a password and a flag saying whether to use them. Password is
 * marked XmlIgnore, so XmlSerializer writes and reads only CryptedPassword, whose accessors pass
 * the value through AD_Utils.
 */
using System.Xml.Serialization;
using EllaVanLib;

namespace sessioninterfaces
{
    public class Credentials
    {
        // Directly keyed values
        private string login = string.Empty;
        private string noncryptedpassword = string.Empty;
        private bool usecreds = false;

        // Constructors
        public Credentials()
        {
        }

        public string Login
        {
            get { return this.login; }
            set { this.login = value; }
        }

        // bonus functions for serialization

        [XmlIgnore]
        public string Password
        {
            get { return this.noncryptedpassword; }
            set { this.noncryptedpassword = value; }
        }
        public bool UseCreds
        {
            get { return this.usecreds; }
            set { this.usecreds = value; }
        }

        public string CryptedPassword
        {
            get { return AD_Utils.EncodeString(this.noncryptedpassword); }
            set
            {
                // If AD_Utils.DecodeString throws anything, the password is left empty and
                // deserialization does not fail.
                try
                {
                    this.noncryptedpassword = AD_Utils.DecodeString(value);
                }
                catch 
                {
                    this.noncryptedpassword = string.Empty;
                } 

            }
        }
    }
}
