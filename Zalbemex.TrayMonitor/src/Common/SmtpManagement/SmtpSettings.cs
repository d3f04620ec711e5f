using Microsoft.Win32;

namespace Zalbemex.Common.SmtpManagement
{
    /// <summary>
    /// The SMTP server the monitor mails its notifications through, read from the registry
    /// (Smtp under the suite's path); the password is kept encrypted.
    /// </summary>
    public class SmtpSettings
    {
        public static readonly string RegPath = Const.CommonRegPath + "\\Smtp";

        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string Recipients { get; set; }

        public SmtpSettings()
        {
            Load();
        }

        /// <summary>
        /// Set when there is a host to send through and recipients to send to.
        /// </summary>
        public bool IsSet
        {
            get { return !string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(Recipients); }
        }

        public void Load()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                Host = key == null ? null : key.GetValue("Host") as string;
                UserName = key == null ? null : key.GetValue("UserName") as string;
                DisplayName = key == null ? null : key.GetValue("DisplayName") as string;
                Recipients = key == null ? null : key.GetValue("Recipients") as string;
                string password = key == null ? null : key.GetValue("Password") as string;
                Password = string.IsNullOrEmpty(password) ? password : EncryptionServices.DecryptTextFromBase64(password);
            }
        }
    }
}
