/*
 * Holds SMTP connection options as plain get/set properties: three independent boolean switches
 * plus a user name and password. No setter validates its input or keeps the values consistent with
 * each other.
 */
namespace sessioninterfaces
{
    public class EllaVanSMTPSettings
    {
        /// <summary>
        /// The three flags start false until a caller sets them.
        /// </summary>
        private bool useAuth;
        private bool useSSL;
        private bool useSSLImpl;
        /// <summary>
        /// The name and password start as empty strings, but the setters accept null, so they are
        /// not guaranteed non-null after assignment.
        /// </summary>
        private string userName = string.Empty;
        private string userPwd = string.Empty;

        public EllaVanSMTPSettings()
        {
        }

        public bool UseAuth
        {
            get
            {
                return this.useAuth;
            }
            set
            {
                this.useAuth = value;
            }
        }

        public bool UseSSL
        {
            get
            {
                return this.useSSL;
            }
            set
            {
                this.useSSL = value;
            }
        }

        public bool UseSSLImpl
        {
            get
            {
                return this.useSSLImpl;
            }
            set
            {
                this.useSSLImpl = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        public string UserPwd
        {
            get
            {
                return this.userPwd;
            }
            set
            {
                this.userPwd = value;
            }
        }
    }
}
