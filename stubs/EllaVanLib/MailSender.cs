// Stand-in for the maker's EllaVanLib mail classes (ISMTPSettings, SMTPSettings, MailSender), which
// cannot be had: only the members PENLib calls, written from its callers. Sends with
// System.Net.Mail.SmtpClient.
using System.Net;
using System.Net.Mail;

namespace EllaVanLib
{
    public interface ISMTPSettings
    {
        bool SmtpAuth { get; set; }
        string SmtpPass { get; set; }
        int SmtpPort { get; set; }
        string SmtpServer { get; set; }
        string SmtpUserName { get; set; }
        bool SmtpUseSSL { get; set; }
        bool UseSSLImplicit { get; set; }
        string SmtpUserFrom { get; set; }
    }

    public class SMTPSettings : ISMTPSettings
    {
        public bool SmtpAuth { get; set; }
        public string SmtpPass { get; set; }
        public int SmtpPort { get; set; }
        public string SmtpServer { get; set; }
        public string SmtpUserName { get; set; }
        public bool SmtpUseSSL { get; set; }
        public bool UseSSLImplicit { get; set; }
        public string SmtpUserFrom { get; set; }
    }

    public class MailSender
    {
        private readonly ISMTPSettings settings;
        private readonly MailMessage message;
        private readonly int timeout;

        public MailSender(ISMTPSettings settings, MailMessage message, int timeout)
        {
            this.settings = settings;
            this.message = message;
            this.timeout = timeout;
        }

        public MailSender(SMTPSettings settings, int timeout)
            : this(settings, null, timeout)
        {
        }

        /// <summary>
        /// Sends the message given to the constructor.
        /// </summary>
        public void SmartSendMail()
        {
            SmartSendMail(message);
        }

        /// <summary>
        /// Sends mail through the configured server; the sender is SmtpUserFrom when the message
        /// has none. Failures are thrown to the caller.
        /// </summary>
        public void SmartSendMail(MailMessage mail)
        {
            if (mail.From == null && !string.IsNullOrEmpty(settings.SmtpUserFrom))
                mail.From = new MailAddress(settings.SmtpUserFrom);
            using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort > 0 ? settings.SmtpPort : 25))
            {
                client.EnableSsl = settings.SmtpUseSSL || settings.UseSSLImplicit;
                if (timeout > 0)
                    client.Timeout = timeout;
                if (settings.SmtpAuth)
                    client.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpPass);
                client.Send(mail);
            }
        }
    }
}
