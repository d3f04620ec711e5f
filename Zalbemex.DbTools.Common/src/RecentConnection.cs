using System;
using System.Globalization;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// A server connection the user has made; kept in the registry by RegistryStorageManager and
    /// passed by value across remoting. The password typed for this session is not stored.
    /// </summary>
    [Serializable]
    public class RecentConnection : HashbasedValueCollection
    {
        private string _password;

        public string ServerName
        {
            get { return this["ServerName"] as string; }
            set { this["ServerName"] = value; }
        }

        /// <summary>
        /// Identifies the server; the server name unless one was set.
        /// </summary>
        public string ServerID
        {
            get { return (this["ServerID"] as string) ?? ServerName; }
            set { this["ServerID"] = value; }
        }

        public string DatabaseName
        {
            get { return this["DatabaseName"] as string; }
            set { this["DatabaseName"] = value; }
        }

        /// <summary>
        /// The login; none means integrated security.
        /// </summary>
        public string UserName
        {
            get { return this["UserName"] as string; }
            set { this["UserName"] = value; }
        }

        public bool IntegratedSecurity
        {
            get { return string.IsNullOrEmpty(UserName); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string PasswordInRegistry
        {
            get { return this["PasswordInRegistry"] as string; }
            set { this["PasswordInRegistry"] = value; }
        }

        public bool AllowSilentLogin
        {
            get { return this["AllowSilentLogin"] != null && Convert.ToBoolean(this["AllowSilentLogin"], CultureInfo.InvariantCulture); }
            set { this["AllowSilentLogin"] = value; }
        }

        public string TableOwnerName
        {
            get { return this["TableOwnerName"] as string; }
            set { this["TableOwnerName"] = value; }
        }

        public string TableName
        {
            get { return this["TableName"] as string; }
            set { this["TableName"] = value; }
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(DatabaseName))
                return ServerName;
            return ServerName + "." + DatabaseName;
        }
    }
}
