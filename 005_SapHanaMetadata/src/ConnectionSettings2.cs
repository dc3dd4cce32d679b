/*
 * Holds 43 named connection settings and lets callers reset, list, check, read, write, rename and
 * export them by name. Each setting lives in one inherited member. Every method below walks the
 * same 43 names in the same order, and a name picks its member through a chain of
 * ValueComparer.Compare tests that stops at the first result of 0. Synchronize and HasKey put
 * default values in place, and TryWrite replaces values from loose object input through Convert.
 * TryRead and Apply hand values back out, while ListKeys and GetValue supply the spaced display
 * names. A setting left out of one method is unseen by that method only.
 */
using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// Each setting has three spellings: the spaced display name such as Auth Scheme, the compact
    /// name such as AuthScheme, and the lowercase compact name such as authscheme. Only the methods
    /// below decide which member holds which setting. For example, Auth Scheme is kept in
    /// ServerName, Port in Label, Timeout in QueueDepth and Views in WorkingPath, so follow these
    /// mappings rather than the member names when reading or changing the code.
    /// </summary>
    internal sealed class ConnectionSettings2 : SyncProvider
    {
        /// <summary>
        /// Sets all 43 members back to their defaults in one pass, using the same value for each
        /// setting that HasKey writes for it. No member is read first, so anything stored through
        /// TryWrite before this call is overwritten. Run it first when both are used. It also gives
        /// every string member non-null text, which Apply relies on when it calls ToString on each
        /// member.
        /// </summary>
        override public void Synchronize()
        {
            // Auth Scheme and SSH Auth Mode, further down, both start as the text Password. They
            // are kept in ServerName and Alias respectively.
            ServerName = "Password";
            UserName = "";
            this.Endpoint = "";
            // Empty Timestamp Is Null is the only boolean setting that starts true. Include System
            // Objects, Include Table Types, Query Passthrough, Use SSH and Use SSL all start
            // false.
            IsSecure = true;
            this.Region = "";
            // Firewall Port is kept as an integer starting at 0. Port and SSH Port below are kept
            // as text, so the three port-like settings do not share one type.
            BatchSize = 0;
            Tenant = "";
            // Firewall Type starts as the text NONE rather than empty. TryRead therefore returns
            // NONE for it after this call, and Apply writes NONE for it.
            ClientId = "NONE";
            ClientSecret = "";
            IsVerbose = false;
            this.AllowDelete = false;
            SchemaName = "";
            LogPath = "";
            // Max Rows starts at -1, the only negative default among the three integer settings.
            // The others are Firewall Port at 0 and Timeout at 30.
            PageSize = -1;
            ContainerName = "";
            this.Marker = "";
            // Port starts as the string 39013 in Label. TryWrite also stores later values with
            // Convert.ToString, so this setting is held as text throughout.
            this.Label = "39013";
            IsDirty = false;
            this.Sort = "";
            Query = "";
            this.Owner = "";
            Alias = "Password";
            this.Route = "";
            Token = "";
            // SSH Client Cert Subject and SSL Client Cert Subject (DeltaToken, below) both start
            // as an asterisk. SSH Client Cert Type starts as PEMKEY_FILE, and SSL Client Cert Type
            // (FolderName) starts as USER.
            Scope = "*";
            Signature = "PEMKEY_FILE";
            PrimaryKey = "";
            PartitionKey = "22";
            MetaName = "";
            PropertyIndex = "";
            BlobName = "";
            HashValue = "";
            EntityName = "";
            DeltaToken = "*";
            FolderName = "USER";
            VersionTag = "";
            ParentId = "";
            ChecksumValue = "";
            // Timeout is the only integer setting with a positive default, 30. TryRead returns it
            // as a boxed integer, and Apply writes it as the text 30.
            QueueDepth = 30;
            LockOwner = "";
            IsRecursive = false;
            IsDeleted = false;
            WorkingPath = "";
        }

        /// <summary>
        /// Besides reporting whether name is known, this resets one setting. When name matches a
        /// spaced display name from ListKeys, that setting's member goes back to the same default
        /// Synchronize gives it, and the method returns true. Any other name changes nothing and
        /// returns false. Only the spaced form is tested, so whether compact input such as
        /// AuthScheme matches depends on ValueComparer alone. Calling it for a setting discards any
        /// earlier TryWrite to that setting.
        /// </summary>
        override public bool HasKey(string name)
        {
            // The tests run top to bottom and return at the first Compare result of 0. A display
            // name listed twice would only ever reach its first branch.
            if (ValueComparer.Compare(name, "Auth Scheme") == 0)
            {
                ServerName = "Password";
                return true;
            }
            if (ValueComparer.Compare(name, "Browsable Schemas") == 0)
            {
                UserName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Database") == 0)
            {
                this.Endpoint = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Empty Timestamp Is Null") == 0)
            {
                IsSecure = true;
                return true;
            }
            if (ValueComparer.Compare(name, "Firewall Password") == 0)
            {
                this.Region = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Firewall Port") == 0)
            {
                BatchSize = 0;
                return true;
            }
            if (ValueComparer.Compare(name, "Firewall Server") == 0)
            {
                Tenant = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Firewall Type") == 0)
            {
                ClientId = "NONE";
                return true;
            }
            if (ValueComparer.Compare(name, "Firewall User") == 0)
            {
                ClientSecret = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Include System Objects") == 0)
            {
                IsVerbose = false;
                return true;
            }
            if (ValueComparer.Compare(name, "Include Table Types") == 0)
            {
                this.AllowDelete = false;
                return true;
            }
            if (ValueComparer.Compare(name, "Location") == 0)
            {
                SchemaName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Log Modules") == 0)
            {
                LogPath = "";
                return true;
            }
            // Resetting Max Rows restores -1, not 0. After this call, a TryRead of maxrows yields
            // the boxed integer -1.
            if (ValueComparer.Compare(name, "Max Rows") == 0)
            {
                PageSize = -1;
                return true;
            }
            if (ValueComparer.Compare(name, "Other") == 0)
            {
                ContainerName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Password") == 0)
            {
                this.Marker = "";
                return true;
            }
            // Port resets to the text 39013, not to an integer. Code reading it back through
            // TryRead gets a string.
            if (ValueComparer.Compare(name, "Port") == 0)
            {
                this.Label = "39013";
                return true;
            }
            if (ValueComparer.Compare(name, "Query Passthrough") == 0)
            {
                IsDirty = false;
                return true;
            }
            if (ValueComparer.Compare(name, "Schema") == 0)
            {
                this.Sort = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Server") == 0)
            {
                Query = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Session Variables") == 0)
            {
                this.Owner = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Auth Mode") == 0)
            {
                Alias = "Password";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Client Cert") == 0)
            {
                this.Route = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Client Cert Password") == 0)
            {
                Token = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Client Cert Subject") == 0)
            {
                Scope = "*";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Client Cert Type") == 0)
            {
                Signature = "PEMKEY_FILE";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Password") == 0)
            {
                PrimaryKey = "";
                return true;
            }
            // SSH Port resets to the text 22, keeping it a string like Port rather than an integer
            // like Firewall Port.
            if (ValueComparer.Compare(name, "SSH Port") == 0)
            {
                PartitionKey = "22";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Server") == 0)
            {
                MetaName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH Server Fingerprint") == 0)
            {
                PropertyIndex = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSH User") == 0)
            {
                BlobName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSL Client Cert") == 0)
            {
                HashValue = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSL Client Cert Password") == 0)
            {
                EntityName = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSL Client Cert Subject") == 0)
            {
                DeltaToken = "*";
                return true;
            }
            if (ValueComparer.Compare(name, "SSL Client Cert Type") == 0)
            {
                FolderName = "USER";
                return true;
            }
            if (ValueComparer.Compare(name, "SSL Server Cert") == 0)
            {
                VersionTag = "";
                return true;
            }
            if (ValueComparer.Compare(name, "SSO Properties") == 0)
            {
                ParentId = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Tables") == 0)
            {
                ChecksumValue = "";
                return true;
            }
            // Timeout resets to the integer 30 in QueueDepth. It is one of only three settings
            // reset to a number.
            if (ValueComparer.Compare(name, "Timeout") == 0)
            {
                QueueDepth = 30;
                return true;
            }
            if (ValueComparer.Compare(name, "User") == 0)
            {
                LockOwner = "";
                return true;
            }
            if (ValueComparer.Compare(name, "Use SSH") == 0)
            {
                IsRecursive = false;
                return true;
            }
            if (ValueComparer.Compare(name, "Use SSL") == 0)
            {
                IsDeleted = false;
                return true;
            }
            if (ValueComparer.Compare(name, "Views") == 0)
            {
                WorkingPath = "";
                return true;
            }
            // This line is reached only when none of the 43 display names matched. No member has
            // been changed by this point.
            return false;
        }

        /// <summary>
        /// Builds a new list on every call, so a caller may change the returned list without
        /// affecting this object or later calls. The 43 spaced names come in the same order the
        /// other methods test them. Each is a name HasKey accepts and GetValue returns. The order
        /// is not a strict ordinal sort, since User comes before Use SSH, so do not binary-search
        /// it. TryRead and TryWrite test lowercase compact names such as authscheme, so whether
        /// these spaced names reach those methods depends on ValueComparer.
        /// </summary>
        override public List<string> ListKeys()
        {
            return new List<string>() { "Auth Scheme", "Browsable Schemas", "Database", "Empty Timestamp Is Null", "Firewall Password", "Firewall Port", "Firewall Server", "Firewall Type", "Firewall User", "Include System Objects", "Include Table Types", "Location", "Log Modules", "Max Rows", "Other", "Password", "Port", "Query Passthrough", "Schema", "Server", "Session Variables", "SSH Auth Mode", "SSH Client Cert", "SSH Client Cert Password", "SSH Client Cert Subject", "SSH Client Cert Type", "SSH Password", "SSH Port", "SSH Server", "SSH Server Fingerprint", "SSH User", "SSL Client Cert", "SSL Client Cert Password", "SSL Client Cert Subject", "SSL Client Cert Type", "SSL Server Cert", "SSO Properties", "Tables", "Timeout", "User", "Use SSH", "Use SSL", "Views" };
        }

        /// <summary>
        /// Reports whether name is one of the 43 settings, given in either compact form such as
        /// AuthScheme or spaced form such as Auth Scheme. It neither reads nor changes any member.
        /// It tests exactly the same pairs as GetValue. A true here therefore means GetValue
        /// returns a non-empty display name for the same input, and false means GetValue returns an
        /// empty string.
        /// </summary>
        override public bool HasValue(string name)
        {
            if (ValueComparer.Compare(name, "AuthScheme") == 0 || ValueComparer.Compare(name, "Auth Scheme") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "BrowsableSchemas") == 0 || ValueComparer.Compare(name, "Browsable Schemas") == 0)
            {
                return true;
            }
            // For one-word settings such as Database, the compact and spaced names are the same
            // text, so both sides of the test compare against one string.
            if (ValueComparer.Compare(name, "Database") == 0 || ValueComparer.Compare(name, "Database") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "EmptyTimestampIsNull") == 0 || ValueComparer.Compare(name, "Empty Timestamp Is Null") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "FirewallPassword") == 0 || ValueComparer.Compare(name, "Firewall Password") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "FirewallPort") == 0 || ValueComparer.Compare(name, "Firewall Port") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "FirewallServer") == 0 || ValueComparer.Compare(name, "Firewall Server") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "FirewallType") == 0 || ValueComparer.Compare(name, "Firewall Type") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "FirewallUser") == 0 || ValueComparer.Compare(name, "Firewall User") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "IncludeSystemObjects") == 0 || ValueComparer.Compare(name, "Include System Objects") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "IncludeTableTypes") == 0 || ValueComparer.Compare(name, "Include Table Types") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Location") == 0 || ValueComparer.Compare(name, "Location") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "LogModules") == 0 || ValueComparer.Compare(name, "Log Modules") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "MaxRows") == 0 || ValueComparer.Compare(name, "Max Rows") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Other") == 0 || ValueComparer.Compare(name, "Other") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Password") == 0 || ValueComparer.Compare(name, "Password") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Port") == 0 || ValueComparer.Compare(name, "Port") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "QueryPassthrough") == 0 || ValueComparer.Compare(name, "Query Passthrough") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Schema") == 0 || ValueComparer.Compare(name, "Schema") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Server") == 0 || ValueComparer.Compare(name, "Server") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SessionVariables") == 0 || ValueComparer.Compare(name, "Session Variables") == 0)
            {
                return true;
            }
            // In compound SSH and SSL names, the compact form keeps the letters in capitals and
            // joined up, as in SSHAuthMode, while the spaced form splits them off, as in SSH Auth
            // Mode. Whether other letter cases match depends on ValueComparer.
            if (ValueComparer.Compare(name, "SSHAuthMode") == 0 || ValueComparer.Compare(name, "SSH Auth Mode") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHClientCert") == 0 || ValueComparer.Compare(name, "SSH Client Cert") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHClientCertPassword") == 0 || ValueComparer.Compare(name, "SSH Client Cert Password") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHClientCertSubject") == 0 || ValueComparer.Compare(name, "SSH Client Cert Subject") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHClientCertType") == 0 || ValueComparer.Compare(name, "SSH Client Cert Type") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHPassword") == 0 || ValueComparer.Compare(name, "SSH Password") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHPort") == 0 || ValueComparer.Compare(name, "SSH Port") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHServer") == 0 || ValueComparer.Compare(name, "SSH Server") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHServerFingerprint") == 0 || ValueComparer.Compare(name, "SSH Server Fingerprint") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSHUser") == 0 || ValueComparer.Compare(name, "SSH User") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSLClientCert") == 0 || ValueComparer.Compare(name, "SSL Client Cert") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSLClientCertPassword") == 0 || ValueComparer.Compare(name, "SSL Client Cert Password") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSLClientCertSubject") == 0 || ValueComparer.Compare(name, "SSL Client Cert Subject") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSLClientCertType") == 0 || ValueComparer.Compare(name, "SSL Client Cert Type") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSLServerCert") == 0 || ValueComparer.Compare(name, "SSL Server Cert") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "SSOProperties") == 0 || ValueComparer.Compare(name, "SSO Properties") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Tables") == 0 || ValueComparer.Compare(name, "Tables") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Timeout") == 0 || ValueComparer.Compare(name, "Timeout") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "User") == 0 || ValueComparer.Compare(name, "User") == 0)
            {
                return true;
            }
            // Use SSH compacts to UseSSH with the acronym still in capitals. The same pattern
            // holds for Use SSL on the next test.
            if (ValueComparer.Compare(name, "UseSSH") == 0 || ValueComparer.Compare(name, "Use SSH") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "UseSSL") == 0 || ValueComparer.Compare(name, "Use SSL") == 0)
            {
                return true;
            }
            if (ValueComparer.Compare(name, "Views") == 0 || ValueComparer.Compare(name, "Views") == 0)
            {
                return true;
            }
            // Unknown names return false. No branch of this method writes to any member, whatever
            // the input.
            return false;
        }

        /// <summary>
        /// Copies the member behind one setting into value and returns true. For an unknown name it
        /// leaves value null and returns false. Names are tested only in lowercase compact form
        /// such as sshclientcerttype. The member goes out as object, so booleans and integers are
        /// boxed with their own types. For example, after Synchronize, reading timeout gives the
        /// integer 30, while reading port gives the string 39013.
        /// </summary>
        override public bool TryRead(string name, out object value)
        {
            // Because value is an out parameter, it must be assigned before any return. Setting
            // null first also gives the unknown-name path its null result.
            value = null;
            if (ValueComparer.Compare(name, "authscheme") == 0)
            {
                value = ServerName;
                return true;
            }
            if (ValueComparer.Compare(name, "browsableschemas") == 0)
            {
                value = UserName;
                return true;
            }
            if (ValueComparer.Compare(name, "database") == 0)
            {
                value = this.Endpoint;
                return true;
            }
            if (ValueComparer.Compare(name, "emptytimestampisnull") == 0)
            {
                // Empty Timestamp Is Null comes back as a boxed boolean, true after Synchronize.
                // This differs from the text True that Apply writes for it.
                value = IsSecure;
                return true;
            }
            if (ValueComparer.Compare(name, "firewallpassword") == 0)
            {
                value = this.Region;
                return true;
            }
            if (ValueComparer.Compare(name, "firewallport") == 0)
            {
                // Firewall Port comes back as a boxed integer, 0 after Synchronize. Casting the
                // result straight to string throws InvalidCastException, so use Convert or an
                // integer cast.
                value = BatchSize;
                return true;
            }
            if (ValueComparer.Compare(name, "firewallserver") == 0)
            {
                value = Tenant;
                return true;
            }
            if (ValueComparer.Compare(name, "firewalltype") == 0)
            {
                value = ClientId;
                return true;
            }
            if (ValueComparer.Compare(name, "firewalluser") == 0)
            {
                value = ClientSecret;
                return true;
            }
            if (ValueComparer.Compare(name, "includesystemobjects") == 0)
            {
                value = IsVerbose;
                return true;
            }
            if (ValueComparer.Compare(name, "includetabletypes") == 0)
            {
                value = this.AllowDelete;
                return true;
            }
            if (ValueComparer.Compare(name, "location") == 0)
            {
                value = SchemaName;
                return true;
            }
            if (ValueComparer.Compare(name, "logmodules") == 0)
            {
                value = LogPath;
                return true;
            }
            if (ValueComparer.Compare(name, "maxrows") == 0)
            {
                // Max Rows comes back as the integer -1 until TryWrite or HasKey changes it.
                value = PageSize;
                return true;
            }
            if (ValueComparer.Compare(name, "other") == 0)
            {
                value = ContainerName;
                return true;
            }
            if (ValueComparer.Compare(name, "password") == 0)
            {
                value = this.Marker;
                return true;
            }
            if (ValueComparer.Compare(name, "port") == 0)
            {
                // Port comes back as text, because this class only ever assigns Label from
                // strings.
                value = this.Label;
                return true;
            }
            if (ValueComparer.Compare(name, "querypassthrough") == 0)
            {
                value = IsDirty;
                return true;
            }
            if (ValueComparer.Compare(name, "schema") == 0)
            {
                value = this.Sort;
                return true;
            }
            if (ValueComparer.Compare(name, "server") == 0)
            {
                value = Query;
                return true;
            }
            if (ValueComparer.Compare(name, "sessionvariables") == 0)
            {
                value = this.Owner;
                return true;
            }
            if (ValueComparer.Compare(name, "sshauthmode") == 0)
            {
                value = Alias;
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcert") == 0)
            {
                value = this.Route;
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcertpassword") == 0)
            {
                value = Token;
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcertsubject") == 0)
            {
                value = Scope;
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcerttype") == 0)
            {
                value = Signature;
                return true;
            }
            if (ValueComparer.Compare(name, "sshpassword") == 0)
            {
                value = PrimaryKey;
                return true;
            }
            if (ValueComparer.Compare(name, "sshport") == 0)
            {
                // SSH Port is likewise text, 22 by default. Firewall Port, by contrast, comes back
                // as a number.
                value = PartitionKey;
                return true;
            }
            if (ValueComparer.Compare(name, "sshserver") == 0)
            {
                value = MetaName;
                return true;
            }
            if (ValueComparer.Compare(name, "sshserverfingerprint") == 0)
            {
                value = PropertyIndex;
                return true;
            }
            if (ValueComparer.Compare(name, "sshuser") == 0)
            {
                value = BlobName;
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcert") == 0)
            {
                value = HashValue;
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcertpassword") == 0)
            {
                value = EntityName;
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcertsubject") == 0)
            {
                value = DeltaToken;
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcerttype") == 0)
            {
                value = FolderName;
                return true;
            }
            if (ValueComparer.Compare(name, "sslservercert") == 0)
            {
                value = VersionTag;
                return true;
            }
            if (ValueComparer.Compare(name, "ssoproperties") == 0)
            {
                value = ParentId;
                return true;
            }
            if (ValueComparer.Compare(name, "tables") == 0)
            {
                value = ChecksumValue;
                return true;
            }
            if (ValueComparer.Compare(name, "timeout") == 0)
            {
                // Timeout is one of three integer settings, together with Firewall Port and Max
                // Rows. Six settings are booleans and the other 34 are text.
                value = QueueDepth;
                return true;
            }
            if (ValueComparer.Compare(name, "user") == 0)
            {
                value = LockOwner;
                return true;
            }
            if (ValueComparer.Compare(name, "usessh") == 0)
            {
                value = IsRecursive;
                return true;
            }
            if (ValueComparer.Compare(name, "usessl") == 0)
            {
                value = IsDeleted;
                return true;
            }
            if (ValueComparer.Compare(name, "views") == 0)
            {
                value = WorkingPath;
                return true;
            }
            // This line is reached when no name matched. value still holds the null assigned at
            // the start.
            return false;
        }

        /// <summary>
        /// Stores value into the member behind one lowercase compact name and returns true. For an
        /// unknown name it changes nothing and returns false. Every branch passes value through
        /// Convert: text settings use Convert.ToString, the six boolean settings Convert.ToBoolean,
        /// and the three integer settings Convert.ToInt32. A null value becomes an empty string,
        /// false or 0. Input that Convert cannot change to the target type throws instead of
        /// returning false. The conversion runs before the assignment, so the member keeps its old
        /// value.
        /// </summary>
        override public bool TryWrite(string name, object value)
        {
            if (ValueComparer.Compare(name, "authscheme") == 0)
            {
                ServerName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "browsableschemas") == 0)
            {
                UserName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "database") == 0)
            {
                this.Endpoint = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "emptytimestampisnull") == 0)
            {
                // Convert.ToBoolean accepts a bool, a number (nonzero gives true) or the text true
                // or false in any letter case. Text such as yes or 1 throws FormatException.
                IsSecure = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "firewallpassword") == 0)
            {
                this.Region = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "firewallport") == 0)
            {
                // Convert.ToInt32 turns the string 8080 into 8080. It turns the double 8080.6 into
                // 8081, rounding to nearest with halves to even. The text abc throws
                // FormatException, and 3000000000 throws OverflowException.
                BatchSize = Convert.ToInt32(value);
                return true;
            }
            if (ValueComparer.Compare(name, "firewallserver") == 0)
            {
                Tenant = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "firewalltype") == 0)
            {
                ClientId = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "firewalluser") == 0)
            {
                ClientSecret = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "includesystemobjects") == 0)
            {
                IsVerbose = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "includetabletypes") == 0)
            {
                this.AllowDelete = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "location") == 0)
            {
                SchemaName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "logmodules") == 0)
            {
                LogPath = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "maxrows") == 0)
            {
                // Any int is stored as given, including the default -1 and other negative values.
                // Convert.ToInt32 applies the same conversion rules as for Firewall Port.
                PageSize = Convert.ToInt32(value);
                return true;
            }
            if (ValueComparer.Compare(name, "other") == 0)
            {
                ContainerName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "password") == 0)
            {
                this.Marker = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "port") == 0)
            {
                // Port goes through Convert.ToString, so passing the integer 30015 stores the text
                // 30015. TryRead later returns that as a string, not an int.
                this.Label = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "querypassthrough") == 0)
            {
                IsDirty = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "schema") == 0)
            {
                this.Sort = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "server") == 0)
            {
                Query = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sessionvariables") == 0)
            {
                this.Owner = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshauthmode") == 0)
            {
                Alias = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcert") == 0)
            {
                this.Route = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcertpassword") == 0)
            {
                Token = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcertsubject") == 0)
            {
                Scope = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshclientcerttype") == 0)
            {
                Signature = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshpassword") == 0)
            {
                PrimaryKey = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshport") == 0)
            {
                // SSH Port is stored as text too, so passing the integer 2222 leaves PartitionKey
                // holding the string 2222.
                PartitionKey = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshserver") == 0)
            {
                MetaName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshserverfingerprint") == 0)
            {
                PropertyIndex = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sshuser") == 0)
            {
                BlobName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcert") == 0)
            {
                HashValue = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcertpassword") == 0)
            {
                EntityName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcertsubject") == 0)
            {
                DeltaToken = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sslclientcerttype") == 0)
            {
                FolderName = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "sslservercert") == 0)
            {
                VersionTag = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "ssoproperties") == 0)
            {
                ParentId = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "tables") == 0)
            {
                ChecksumValue = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "timeout") == 0)
            {
                // Timeout, like Firewall Port and Max Rows, throws rather than storing when
                // Convert.ToInt32 cannot convert the input.
                QueueDepth = Convert.ToInt32(value);
                return true;
            }
            if (ValueComparer.Compare(name, "user") == 0)
            {
                LockOwner = Convert.ToString(value);
                return true;
            }
            if (ValueComparer.Compare(name, "usessh") == 0)
            {
                // Use SSH is stored in IsRecursive. Both the string False and the integer 0 give
                // false.
                IsRecursive = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "usessl") == 0)
            {
                IsDeleted = Convert.ToBoolean(value);
                return true;
            }
            if (ValueComparer.Compare(name, "views") == 0)
            {
                WorkingPath = Convert.ToString(value);
                return true;
            }
            // No member is touched for an unknown name, so a false result means the object is
            // unchanged.
            return false;
        }

        /// <summary>
        /// Turns either spelling of a setting name into its spaced display name and returns an
        /// empty string for anything else. For example, SSHClientCertType and SSH Client Cert Type
        /// both give SSH Client Cert Type. It reads no member, so the result never depends on
        /// current values. The names it returns are the ones ListKeys lists and HasKey accepts.
        /// </summary>
        override public string GetValue(string name)
        {
            if (ValueComparer.Compare(name, "AuthScheme") == 0 || ValueComparer.Compare(name, "Auth Scheme") == 0)
            {
                return "Auth Scheme";
            }
            if (ValueComparer.Compare(name, "BrowsableSchemas") == 0 || ValueComparer.Compare(name, "Browsable Schemas") == 0)
            {
                return "Browsable Schemas";
            }
            if (ValueComparer.Compare(name, "Database") == 0 || ValueComparer.Compare(name, "Database") == 0)
            {
                return "Database";
            }
            if (ValueComparer.Compare(name, "EmptyTimestampIsNull") == 0 || ValueComparer.Compare(name, "Empty Timestamp Is Null") == 0)
            {
                return "Empty Timestamp Is Null";
            }
            if (ValueComparer.Compare(name, "FirewallPassword") == 0 || ValueComparer.Compare(name, "Firewall Password") == 0)
            {
                return "Firewall Password";
            }
            if (ValueComparer.Compare(name, "FirewallPort") == 0 || ValueComparer.Compare(name, "Firewall Port") == 0)
            {
                return "Firewall Port";
            }
            if (ValueComparer.Compare(name, "FirewallServer") == 0 || ValueComparer.Compare(name, "Firewall Server") == 0)
            {
                return "Firewall Server";
            }
            if (ValueComparer.Compare(name, "FirewallType") == 0 || ValueComparer.Compare(name, "Firewall Type") == 0)
            {
                return "Firewall Type";
            }
            if (ValueComparer.Compare(name, "FirewallUser") == 0 || ValueComparer.Compare(name, "Firewall User") == 0)
            {
                return "Firewall User";
            }
            if (ValueComparer.Compare(name, "IncludeSystemObjects") == 0 || ValueComparer.Compare(name, "Include System Objects") == 0)
            {
                return "Include System Objects";
            }
            if (ValueComparer.Compare(name, "IncludeTableTypes") == 0 || ValueComparer.Compare(name, "Include Table Types") == 0)
            {
                return "Include Table Types";
            }
            if (ValueComparer.Compare(name, "Location") == 0 || ValueComparer.Compare(name, "Location") == 0)
            {
                return "Location";
            }
            if (ValueComparer.Compare(name, "LogModules") == 0 || ValueComparer.Compare(name, "Log Modules") == 0)
            {
                return "Log Modules";
            }
            if (ValueComparer.Compare(name, "MaxRows") == 0 || ValueComparer.Compare(name, "Max Rows") == 0)
            {
                return "Max Rows";
            }
            if (ValueComparer.Compare(name, "Other") == 0 || ValueComparer.Compare(name, "Other") == 0)
            {
                return "Other";
            }
            if (ValueComparer.Compare(name, "Password") == 0 || ValueComparer.Compare(name, "Password") == 0)
            {
                return "Password";
            }
            if (ValueComparer.Compare(name, "Port") == 0 || ValueComparer.Compare(name, "Port") == 0)
            {
                return "Port";
            }
            if (ValueComparer.Compare(name, "QueryPassthrough") == 0 || ValueComparer.Compare(name, "Query Passthrough") == 0)
            {
                return "Query Passthrough";
            }
            if (ValueComparer.Compare(name, "Schema") == 0 || ValueComparer.Compare(name, "Schema") == 0)
            {
                return "Schema";
            }
            if (ValueComparer.Compare(name, "Server") == 0 || ValueComparer.Compare(name, "Server") == 0)
            {
                return "Server";
            }
            if (ValueComparer.Compare(name, "SessionVariables") == 0 || ValueComparer.Compare(name, "Session Variables") == 0)
            {
                return "Session Variables";
            }
            if (ValueComparer.Compare(name, "SSHAuthMode") == 0 || ValueComparer.Compare(name, "SSH Auth Mode") == 0)
            {
                return "SSH Auth Mode";
            }
            if (ValueComparer.Compare(name, "SSHClientCert") == 0 || ValueComparer.Compare(name, "SSH Client Cert") == 0)
            {
                return "SSH Client Cert";
            }
            if (ValueComparer.Compare(name, "SSHClientCertPassword") == 0 || ValueComparer.Compare(name, "SSH Client Cert Password") == 0)
            {
                return "SSH Client Cert Password";
            }
            if (ValueComparer.Compare(name, "SSHClientCertSubject") == 0 || ValueComparer.Compare(name, "SSH Client Cert Subject") == 0)
            {
                return "SSH Client Cert Subject";
            }
            if (ValueComparer.Compare(name, "SSHClientCertType") == 0 || ValueComparer.Compare(name, "SSH Client Cert Type") == 0)
            {
                return "SSH Client Cert Type";
            }
            if (ValueComparer.Compare(name, "SSHPassword") == 0 || ValueComparer.Compare(name, "SSH Password") == 0)
            {
                return "SSH Password";
            }
            if (ValueComparer.Compare(name, "SSHPort") == 0 || ValueComparer.Compare(name, "SSH Port") == 0)
            {
                return "SSH Port";
            }
            if (ValueComparer.Compare(name, "SSHServer") == 0 || ValueComparer.Compare(name, "SSH Server") == 0)
            {
                return "SSH Server";
            }
            if (ValueComparer.Compare(name, "SSHServerFingerprint") == 0 || ValueComparer.Compare(name, "SSH Server Fingerprint") == 0)
            {
                return "SSH Server Fingerprint";
            }
            if (ValueComparer.Compare(name, "SSHUser") == 0 || ValueComparer.Compare(name, "SSH User") == 0)
            {
                return "SSH User";
            }
            if (ValueComparer.Compare(name, "SSLClientCert") == 0 || ValueComparer.Compare(name, "SSL Client Cert") == 0)
            {
                return "SSL Client Cert";
            }
            if (ValueComparer.Compare(name, "SSLClientCertPassword") == 0 || ValueComparer.Compare(name, "SSL Client Cert Password") == 0)
            {
                return "SSL Client Cert Password";
            }
            if (ValueComparer.Compare(name, "SSLClientCertSubject") == 0 || ValueComparer.Compare(name, "SSL Client Cert Subject") == 0)
            {
                return "SSL Client Cert Subject";
            }
            if (ValueComparer.Compare(name, "SSLClientCertType") == 0 || ValueComparer.Compare(name, "SSL Client Cert Type") == 0)
            {
                return "SSL Client Cert Type";
            }
            if (ValueComparer.Compare(name, "SSLServerCert") == 0 || ValueComparer.Compare(name, "SSL Server Cert") == 0)
            {
                return "SSL Server Cert";
            }
            if (ValueComparer.Compare(name, "SSOProperties") == 0 || ValueComparer.Compare(name, "SSO Properties") == 0)
            {
                return "SSO Properties";
            }
            if (ValueComparer.Compare(name, "Tables") == 0 || ValueComparer.Compare(name, "Tables") == 0)
            {
                return "Tables";
            }
            if (ValueComparer.Compare(name, "Timeout") == 0 || ValueComparer.Compare(name, "Timeout") == 0)
            {
                return "Timeout";
            }
            if (ValueComparer.Compare(name, "User") == 0 || ValueComparer.Compare(name, "User") == 0)
            {
                return "User";
            }
            if (ValueComparer.Compare(name, "UseSSH") == 0 || ValueComparer.Compare(name, "Use SSH") == 0)
            {
                return "Use SSH";
            }
            if (ValueComparer.Compare(name, "UseSSL") == 0 || ValueComparer.Compare(name, "Use SSL") == 0)
            {
                return "Use SSL";
            }
            if (ValueComparer.Compare(name, "Views") == 0 || ValueComparer.Compare(name, "Views") == 0)
            {
                return "Views";
            }
            // An empty result marks an unknown name, which matches HasValue returning false for
            // the same input.
            return "";
        }

        /// <summary>
        /// Copies every setting into table as text, but only under names table does not yet
        /// contain. Entries already in table therefore win over this object's members. Presence is
        /// checked with the StringUtil.ToLookupKey form of the compact name, while the write uses
        /// its StringUtil.ToDisplayKey form. If the two forms point to different entries for a
        /// name, the check does not stop a repeat write. Calling ToString on a null string member
        /// throws NullReferenceException, so values must be set first, for example by Synchronize.
        /// </summary>
        override public void Apply(AttributeTable table)
        {
            // On a table that lacks these names, all 43 settings are written. Each later setting
            // is checked independently, so one present key does not stop the rest.
            if (!table.ContainsKey(StringUtil.ToLookupKey("AuthScheme")))
            {
                table.Set(StringUtil.ToDisplayKey("AuthScheme"), ServerName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("BrowsableSchemas")))
            {
                table.Set(StringUtil.ToDisplayKey("BrowsableSchemas"), UserName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Database")))
            {
                table.Set(StringUtil.ToDisplayKey("Database"), this.Endpoint.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("EmptyTimestampIsNull")))
            {
                // bool.ToString returns True or False with a capital first letter, so after
                // Synchronize this writes True.
                table.Set(StringUtil.ToDisplayKey("EmptyTimestampIsNull"), IsSecure.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("FirewallPassword")))
            {
                table.Set(StringUtil.ToDisplayKey("FirewallPassword"), this.Region.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("FirewallPort")))
            {
                // int.ToString formats with the current culture. After Synchronize, Firewall Port
                // is written as 0.
                table.Set(StringUtil.ToDisplayKey("FirewallPort"), BatchSize.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("FirewallServer")))
            {
                table.Set(StringUtil.ToDisplayKey("FirewallServer"), Tenant.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("FirewallType")))
            {
                table.Set(StringUtil.ToDisplayKey("FirewallType"), ClientId.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("FirewallUser")))
            {
                table.Set(StringUtil.ToDisplayKey("FirewallUser"), ClientSecret.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("IncludeSystemObjects")))
            {
                table.Set(StringUtil.ToDisplayKey("IncludeSystemObjects"), IsVerbose.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("IncludeTableTypes")))
            {
                table.Set(StringUtil.ToDisplayKey("IncludeTableTypes"), this.AllowDelete.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Location")))
            {
                table.Set(StringUtil.ToDisplayKey("Location"), SchemaName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("LogModules")))
            {
                table.Set(StringUtil.ToDisplayKey("LogModules"), LogPath.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("MaxRows")))
            {
                // Max Rows is written as -1 by default, with the minus sign taken from the current
                // culture's number format.
                table.Set(StringUtil.ToDisplayKey("MaxRows"), PageSize.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Other")))
            {
                table.Set(StringUtil.ToDisplayKey("Other"), ContainerName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Password")))
            {
                table.Set(StringUtil.ToDisplayKey("Password"), this.Marker.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Port")))
            {
                // Label is already text, and ToString on a string returns that same string, so the
                // default writes 39013 unchanged.
                table.Set(StringUtil.ToDisplayKey("Port"), this.Label.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("QueryPassthrough")))
            {
                table.Set(StringUtil.ToDisplayKey("QueryPassthrough"), IsDirty.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Schema")))
            {
                table.Set(StringUtil.ToDisplayKey("Schema"), this.Sort.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Server")))
            {
                table.Set(StringUtil.ToDisplayKey("Server"), Query.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SessionVariables")))
            {
                table.Set(StringUtil.ToDisplayKey("SessionVariables"), this.Owner.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHAuthMode")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHAuthMode"), Alias.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHClientCert")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHClientCert"), this.Route.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHClientCertPassword")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHClientCertPassword"), Token.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHClientCertSubject")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHClientCertSubject"), Scope.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHClientCertType")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHClientCertType"), Signature.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHPassword")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHPassword"), PrimaryKey.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHPort")))
            {
                // SSH Port is written from text as well, 22 by default, unlike Firewall Port,
                // which is formatted from an integer.
                table.Set(StringUtil.ToDisplayKey("SSHPort"), PartitionKey.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHServer")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHServer"), MetaName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHServerFingerprint")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHServerFingerprint"), PropertyIndex.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSHUser")))
            {
                table.Set(StringUtil.ToDisplayKey("SSHUser"), BlobName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSLClientCert")))
            {
                table.Set(StringUtil.ToDisplayKey("SSLClientCert"), HashValue.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSLClientCertPassword")))
            {
                table.Set(StringUtil.ToDisplayKey("SSLClientCertPassword"), EntityName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSLClientCertSubject")))
            {
                table.Set(StringUtil.ToDisplayKey("SSLClientCertSubject"), DeltaToken.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSLClientCertType")))
            {
                table.Set(StringUtil.ToDisplayKey("SSLClientCertType"), FolderName.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSLServerCert")))
            {
                table.Set(StringUtil.ToDisplayKey("SSLServerCert"), VersionTag.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("SSOProperties")))
            {
                table.Set(StringUtil.ToDisplayKey("SSOProperties"), ParentId.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Tables")))
            {
                table.Set(StringUtil.ToDisplayKey("Tables"), ChecksumValue.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Timeout")))
            {
                // Timeout is formatted from its integer member and is written as 30 after
                // Synchronize.
                table.Set(StringUtil.ToDisplayKey("Timeout"), QueueDepth.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("User")))
            {
                table.Set(StringUtil.ToDisplayKey("User"), LockOwner.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("UseSSH")))
            {
                // Use SSH is taken from IsRecursive and is written as False after Synchronize.
                table.Set(StringUtil.ToDisplayKey("UseSSH"), IsRecursive.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("UseSSL")))
            {
                table.Set(StringUtil.ToDisplayKey("UseSSL"), IsDeleted.ToString());
            }
            if (!table.ContainsKey(StringUtil.ToLookupKey("Views")))
            {
                // Views, taken from WorkingPath, ends the same 43-step order that every method
                // above follows.
                table.Set(StringUtil.ToDisplayKey("Views"), WorkingPath.ToString());
            }
        }
    }
}
