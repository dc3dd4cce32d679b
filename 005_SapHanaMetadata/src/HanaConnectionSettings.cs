/*
 * Turns a connection's string properties into one settings object. FromConnection reads each key
 * through GetConnectionProperty, converts values with StringUtil helpers and fills the public
 * fields, which callers then read directly. Besides returning the object, it writes the static
 * ReplyStream.DefaultTimeout, so building settings changes a value shared across the process.
 * ParseSessionVariables splits the SessionVariables property into a flat list.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal class HanaConnectionSettings {
        /// <summary>
        /// This initializer only matters for instances not built by FromConnection, which assigns
        /// the field again from the FetchSize property.
        /// </summary>
        public int FetchSize = 32766;
        public string AuthScheme;
        public string Server;
        public int Port;
        public string Database;
        public string Schema;
        public string User;
        public string Password;
        public string LogFile;
        public int Verbosity;
        public string MaxLogFileSize;
        public string FirewallServer;
        public int FirewallPort;
        public string FirewallUser;
        public string FirewallPassword;
        public string FirewallType;
        /// <summary>
        /// Holds 1000 times the converted Timeout property; when StringUtil.Se yields 10, this is
        /// 10000.
        /// </summary>
        public int Timeout;
        public int MaxPacketSize;
        public bool EmptyTimestampIsNull;
        public bool UseSsl;
        public int SslClientCertType;
        public string SslClientCert;
        public string SslClientCertPassword;
        public string SslClientCertSubject;
        public string SslServerCert;
        /// <summary>
        /// Flat list from ParseSessionVariables that alternates each pair's p and a. It is null
        /// when ParseSessionVariables returns null.
        /// </summary>
        public ItemList3<string> SessionVariables;
        public bool IncludeSystemObjects;
        public bool IncludeTableTypes;
        public bool UseSsh;
        public string SshAuthMode;
        public string SshServer;
        public int SshPort;
        public string SshUser;
        public string SshPassword;
        public string SshServerFingerprint;
        public int SshClientCertType;
        public string SshClientCert;
        public string SshClientCertPassword;
        public string SshClientCertSubject;
        public bool IgnoreAliasInMerge;
        public bool IgnoreDatabase;
        internal static HanaConnectionSettings FromConnection(IDataConnection connection) {
            HanaConnectionSettings settings = new HanaConnectionSettings();
            // Keys are passed exactly as spelled here, mixed case included, so renaming one
            // changes which property is read.
            settings.AuthScheme = connection.GetConnectionProperty("authscheme");
            settings.Server = connection.GetConnectionProperty("server");
            settings.Port = StringUtil.Se(connection.GetConnectionProperty("port"), 39013);
            settings.Database = connection.GetConnectionProperty("database");
            // Upper-cased when present; a missing database stays null.
            settings.Database = ((settings.Database == null) ? null : settings.Database.ToUpper());
            settings.Schema = connection.GetConnectionProperty("schema");
            settings.User = StringUtil.Sy(connection.GetConnectionProperty("user"), "");
            settings.Password = StringUtil.Sy(connection.GetConnectionProperty("password"), "");
            settings.LogFile = connection.GetConnectionProperty("Logfile");
            settings.Verbosity = StringUtil.Se(connection.GetConnectionProperty("Verbosity"), 0);
            settings.MaxLogFileSize = connection.GetConnectionProperty("maxlogfilesize");
            settings.FirewallServer = connection.GetConnectionProperty("FirewallServer");
            settings.FirewallPort = StringUtil.Se(connection.GetConnectionProperty("FirewallPort"), -1);
            settings.FirewallUser = connection.GetConnectionProperty("FirewallUser");
            settings.FirewallPassword = connection.GetConnectionProperty("FirewallPassword");
            settings.FirewallType = StringUtil.Sy(connection.GetConnectionProperty("FirewallType"), "");
            // The scaling happens before the assignment below, so DefaultTimeout receives the
            // multiplied value, for example 10 becomes 10000.
            settings.Timeout = StringUtil.Se(connection.GetConnectionProperty("Timeout"), 10) * 1000;
            settings.MaxPacketSize = StringUtil.Se(connection.GetConnectionProperty("MaxPacketSize"), 130000);
            // Replaces the process-wide static ReplyStream.DefaultTimeout, so the most recently
            // built settings decide it.
            ReplyStream.DefaultTimeout = settings.Timeout;
            // Reading HanaDriverConfig.OptionBuilder runs HanaDriverConfig's static constructor if
            // it has not yet run, and that constructor clears and refills FunctionRegistry.U. The
            // driver-wide UseSSL option is passed as the second argument.
            settings.UseSsl = StringUtil.St(connection.GetConnectionProperty("UseSSL"), HanaDriverConfig.OptionBuilder.GetConfigAsBoolean(DbOptions.UseSSL));
            settings.SslClientCertType = StringUtil.aMV(connection.GetConnectionProperty("SSLClientCertType"));
            settings.SslClientCert = connection.GetConnectionProperty("SSLClientCert");
            settings.SslClientCertPassword = connection.GetConnectionProperty("SSLClientCertPassword");
            settings.SslClientCertSubject = connection.GetConnectionProperty("SSLClientCertSubject");
            settings.SslServerCert = connection.GetConnectionProperty("SSLServerCert");
            // The property text goes through StringUtil.Sy with an empty string before parsing.
            string sessionVariables = StringUtil.Sy(connection.GetConnectionProperty("SessionVariables"), "");
            settings.SessionVariables = HanaConnectionSettings.ParseSessionVariables(sessionVariables);
            settings.IncludeSystemObjects = StringUtil.St(connection.GetConnectionProperty("IncludeSystemObjects"), false);
            settings.IncludeTableTypes = StringUtil.St(connection.GetConnectionProperty("IncludeTableTypes"), false);
            // Assigned again here, replacing the value from the field initializer.
            settings.FetchSize = StringUtil.Se(connection.GetConnectionProperty("FetchSize"), 32766);
            settings.EmptyTimestampIsNull = StringUtil.St(connection.GetConnectionProperty("EmptyTimestampIsNull"), true);
            settings.UseSsh = StringUtil.St(connection.GetConnectionProperty("UseSSH"), false);
            settings.SshAuthMode = connection.GetConnectionProperty("SSHAuthMode");
            settings.SshUser = connection.GetConnectionProperty("SSHUser");
            settings.SshPassword = connection.GetConnectionProperty("SSHPassword");
            settings.SshServer = connection.GetConnectionProperty("SSHServer");
            settings.SshPort = StringUtil.Se(connection.GetConnectionProperty("SSHPort"), 22);
            settings.SshServerFingerprint = connection.GetConnectionProperty("SSHServerFingerPrint");
            settings.SshClientCert = connection.GetConnectionProperty("SSHClientCert");
            settings.SshClientCertType = StringUtil.aMV(connection.GetConnectionProperty("SSHClientCertType"));
            settings.SshClientCertSubject = connection.GetConnectionProperty("SSHClientCertSubject");
            settings.SshClientCertPassword = connection.GetConnectionProperty("SSHClientCertPassword");
            settings.IgnoreAliasInMerge = StringUtil.St(connection.GetConnectionProperty("IgnoreAliasInMerge"), false);
            settings.IgnoreDatabase = StringUtil.St(connection.GetConnectionProperty("IgnoreDatabase"), false);
            return settings;
        }

        /// <summary>
        /// Reads pairs from a ConnectionStringParser configured with ',' and false until O()
        /// returns null, appending p and then a for each pair. Pairs whose p is null are skipped.
        /// Example: two pairs yield four entries, p1, a1, p2, a2. Returns null rather than an empty
        /// list when StringUtil.aYV holds for the input.
        /// </summary>
        internal static ItemList3<string> ParseSessionVariables(string value) {
            if (StringUtil.aYV(value)) {
                return null;
            }
            ItemList3<string> variables = new ItemList3<string>();
            ConnectionStringParser parser = new ConnectionStringParser(value);
            parser.u(',');
            parser.O(false);
            ConnectionStringPair pair;
            while ((pair = parser.O()) != null) {
                if (pair.p != null) {
                    // A pair with p but no a throws, and the message quotes the whole input
                    // string.
                    if (pair.a == null) {
                        throw ErrorMessages.CreateException("HanaSession", "Invalid sessionVariables {0}.", new object[]
                        {
                        value
                        });
                    }
                    variables.Add(pair.p);
                    variables.Add(pair.a);
                }
            }
            return variables;
        }
    }
}
