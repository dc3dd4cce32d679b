/*
 * Holds a set of connection settings as typed properties and moves them between three name forms.
 * The forms are spaced display names such as "Auth Scheme", compact names such as "AuthScheme" and
 * lower-case forms such as "authscheme". Synchronize loads the default of every setting, TryWrite
 * converts incoming objects into the typed properties, TryRead hands them back boxed, and Apply
 * copies them as strings into an AttributeTable without replacing entries the table already holds.
 * HasValue and GetValue recognise and canonicalise names, ListKeys enumerates the display names,
 * and HasKey puts one setting back to its default. All name matching goes through
 * ValueComparer.Compare returning zero, and a given key maps to the same property in every method
 * below.
 */
using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
  /// <summary>
  /// Property names here do not mirror the setting keys, so the pairing is fixed only by the
  /// branches below. For example "Auth Scheme" is held in ServerName, "Port" in the string Label,
  /// "Cache Tolerance" in the int Timeout and the "Timeout" key in the int QueueDepth. A new or
  /// renamed setting has to be added with the same property and default to Synchronize, HasKey,
  /// ListKeys, HasValue, TryRead, TryWrite, GetValue and Apply. If one of them is missed, the views
  /// stop agreeing.
  /// </summary>
  internal sealed class SapHanaConnectionSettings : SyncProvider
  {
    /// <summary>
    /// Assigns the default of all 63 settings, one assignment per key in the same order as
    /// ListKeys, and overwrites anything TryWrite stored earlier. To get defaults plus overrides,
    /// call this first and TryWrite afterwards; calling it later wipes the overrides. Each HasKey
    /// branch repeats one of these assignments, so a changed default must be changed in both places
    /// or a single-key reset will disagree with a full reset.
    /// </summary>
    public override void Synchronize()
    {
      // Default for the "Auth Scheme" key. The literal "Password" here is a value of that setting
      // and has nothing to do with the "Password" key, whose value lives in Marker and defaults to
      // an empty string.
      ServerName = "Password";
      IsEnabled = false;
      Port = 0;
      UserName = "";
      Password = "";
      // The path keeps its %APPDATA% token as literal text. Nothing in this class expands it, so
      // TryRead returns it and Apply writes it exactly as written here.
      DatabaseName = "%APPDATA%\\EvdeFen\\SAPHANA Data Provider";
      IsCompressed = false;
      ProxyHost = "";
      // Default for the "Cache Tolerance" key, kept in the int property named Timeout; Apply
      // writes it as "600". It is not the "Timeout" key, which is held in QueueDepth further down.
      Timeout = 600;
      RetryCount = 0;
      Endpoint = "";
      IsSecure = true;
      Region = "";
      BatchSize = 0;
      Tenant = "";
      ClientId = "NONE";
      ClientSecret = "";
      IsVerbose = false;
      AllowDelete = false;
      SchemaName = "%APPDATA%\\EvdeFen\\SAPHANA Data Provider\\Schema";
      TablePrefix = "";
      LogPath = "";
      // "Max Log File Count" defaults to a negative int that is stored as is. TryRead returns a
      // boxed -1 and Apply writes the text "-1"; the same holds for PageSize under "Max Rows" two
      // lines down.
      MaxItems = -1;
      // "Max Log File Size" is held as a string, so the default keeps its unit suffix. TryWrite
      // accepts any text for it through Convert.ToString, and no size parsing happens in this
      // class.
      Culture = "100MB";
      PageSize = -1;
      IsReadOnly = false;
      ContainerName = "";
      Marker = "";
      ThrottleLimit = 60;
      Attempts = 100;
      Interval = 1;
      Version = 60;
      // The "Port" setting is string-typed even though its default is all digits. TryWrite("port",
      // 39015) therefore stores the text "39015", and TryRead returns a string, not an int. "SSH
      // Port" in PartitionKey is likewise a string.
      Label = "39013";
      // Default for "Query Passthrough". Together with IsSecure under "Empty Timestamp Is Null",
      // it is one of only two boolean settings that start as true; every other bool here starts
      // false.
      IsDirty = true;
      IsPaused = false;
      Filter = "";
      Sort = "";
      Query = "";
      Owner = "";
      Alias = "Password";
      Route = "";
      Token = "";
      // "SSH Client Cert Subject" defaults to a single asterisk, and "SSL Client Cert Subject"
      // gets the same value through DeltaToken below. Both are plain strings that are passed
      // through unchanged.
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
      // Default for the "Timeout" key. It is held in QueueDepth, so code that reads the property
      // named Timeout gets the "Cache Tolerance" value of 600 instead of this 30.
      QueueDepth = 30;
      IsActive = false;
      LockOwner = "";
      IsRecursive = false;
      IsDeleted = false;
      // "Verbosity" is held as the string "1", not a number, so a later TryWrite("verbosity", 3)
      // stores "3" and Apply writes it back as text.
      TargetPath = "1";
      WorkingPath = "";
    }

    /// <summary>
    /// Although it returns a bool like a lookup, every matching branch also writes that setting's
    /// default back into its property, so the call discards whatever TryWrite stored for that key.
    /// Only the spaced display names from ListKeys are compared here. "AuthScheme" or "authscheme"
    /// reach the final false, with no property changed, unless ValueComparer.Compare treats them as
    /// equal to the spaced form.
    /// </summary>
    public override bool HasKey(string name)
    {
      // Example: after TryWrite("authscheme", "Basic"), calling HasKey("Auth Scheme") sets
      // ServerName back to "Password" and returns true, so a later TryRead("authscheme") yields
      // "Password".
      if (ValueComparer.Compare(name, "Auth Scheme") == 0)
      {
        ServerName = "Password";

        return true;
      }

      if (ValueComparer.Compare(name, "Auto Cache") == 0)
      {
        IsEnabled = false;

        return true;
      }

      if (ValueComparer.Compare(name, "Batch Size") == 0)
      {
        Port = 0;

        return true;
      }

      if (ValueComparer.Compare(name, "Browsable Schemas") == 0)
      {
        UserName = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Cache Connection") == 0)
      {
        Password = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Cache Location") == 0)
      {
        DatabaseName = "%APPDATA%\\EvdeFen\\SAPHANA Data Provider";

        return true;
      }

      if (ValueComparer.Compare(name, "Cache Metadata") == 0)
      {
        IsCompressed = false;

        return true;
      }

      if (ValueComparer.Compare(name, "Cache Provider") == 0)
      {
        ProxyHost = "";

        return true;
      }

      // Resets the int property named Timeout to 600 because that property holds "Cache
      // Tolerance". The "Timeout" key itself is reset by a later branch into QueueDepth.
      if (ValueComparer.Compare(name, "Cache Tolerance") == 0)
      {
        Timeout = 600;

        return true;
      }

      if (ValueComparer.Compare(name, "Connection Life Time") == 0)
      {
        RetryCount = 0;

        return true;
      }

      if (ValueComparer.Compare(name, "Database") == 0)
      {
        Endpoint = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Empty Timestamp Is Null") == 0)
      {
        IsSecure = true;

        return true;
      }

      if (ValueComparer.Compare(name, "Firewall Password") == 0)
      {
        Region = "";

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
        AllowDelete = false;

        return true;
      }

      if (ValueComparer.Compare(name, "Location") == 0)
      {
        SchemaName = "%APPDATA%\\EvdeFen\\SAPHANA Data Provider\\Schema";

        return true;
      }

      if (ValueComparer.Compare(name, "Logfile") == 0)
      {
        TablePrefix = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Log Modules") == 0)
      {
        LogPath = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Max Log File Count") == 0)
      {
        MaxItems = -1;

        return true;
      }

      if (ValueComparer.Compare(name, "Max Log File Size") == 0)
      {
        Culture = "100MB";

        return true;
      }

      if (ValueComparer.Compare(name, "Max Rows") == 0)
      {
        PageSize = -1;

        return true;
      }

      if (ValueComparer.Compare(name, "Offline") == 0)
      {
        IsReadOnly = false;

        return true;
      }

      if (ValueComparer.Compare(name, "Other") == 0)
      {
        ContainerName = "";

        return true;
      }

      // The "Password" key resets Marker to an empty string. The "Password" text that appears as
      // the Auth Scheme and SSH Auth Mode defaults is unrelated to this branch.
      if (ValueComparer.Compare(name, "Password") == 0)
      {
        Marker = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Pool Idle Timeout") == 0)
      {
        ThrottleLimit = 60;

        return true;
      }

      if (ValueComparer.Compare(name, "Pool Max Size") == 0)
      {
        Attempts = 100;

        return true;
      }

      if (ValueComparer.Compare(name, "Pool Min Size") == 0)
      {
        Interval = 1;

        return true;
      }

      if (ValueComparer.Compare(name, "Pool Wait Time") == 0)
      {
        Version = 60;

        return true;
      }

      // The "Port" key resets the string property Label to "39013", keeping the string type used
      // by TryWrite and Apply.
      if (ValueComparer.Compare(name, "Port") == 0)
      {
        Label = "39013";

        return true;
      }

      if (ValueComparer.Compare(name, "Query Passthrough") == 0)
      {
        IsDirty = true;

        return true;
      }

      if (ValueComparer.Compare(name, "Readonly") == 0)
      {
        IsPaused = false;

        return true;
      }

      if (ValueComparer.Compare(name, "RTK") == 0)
      {
        Filter = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Schema") == 0)
      {
        Sort = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Server") == 0)
      {
        Query = "";

        return true;
      }

      if (ValueComparer.Compare(name, "Session Variables") == 0)
      {
        Owner = "";

        return true;
      }

      if (ValueComparer.Compare(name, "SSH Auth Mode") == 0)
      {
        Alias = "Password";

        return true;
      }

      if (ValueComparer.Compare(name, "SSH Client Cert") == 0)
      {
        Route = "";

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

      // The "Timeout" key resets QueueDepth to 30, matching Synchronize; the property called
      // Timeout stays as it was.
      if (ValueComparer.Compare(name, "Timeout") == 0)
      {
        QueueDepth = 30;

        return true;
      }

      if (ValueComparer.Compare(name, "Use Connection Pooling") == 0)
      {
        IsActive = false;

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

      if (ValueComparer.Compare(name, "Verbosity") == 0)
      {
        TargetPath = "1";

        return true;
      }

      if (ValueComparer.Compare(name, "Views") == 0)
      {
        WorkingPath = "";

        return true;
      }

      // An unknown or non-display-form name falls through every branch. It leaves all properties
      // untouched and reports false.
      return false;
    }

    /// <summary>
    /// Builds a new list on every call, so a caller may sort or modify the result without affecting
    /// later calls. The entries are the spaced display names that HasKey compares and GetValue
    /// returns. Their order is the fixed order written here, which is the same order used by
    /// Synchronize and the other methods, and the list is not sorted at run time.
    /// </summary>
    public override List<string> ListKeys()
    {
      return (new List<string>
      {
        "Auth Scheme",
        "Auto Cache",
        "Batch Size",
        "Browsable Schemas",
        "Cache Connection",
        "Cache Location",
        "Cache Metadata",
        "Cache Provider",
        "Cache Tolerance",
        "Connection Life Time",
        "Database",
        "Empty Timestamp Is Null",
        "Firewall Password",
        "Firewall Port",
        "Firewall Server",
        "Firewall Type",
        "Firewall User",
        "Include System Objects",
        "Include Table Types",
        "Location",
        "Logfile",
        "Log Modules",
        "Max Log File Count",
        "Max Log File Size",
        "Max Rows",
        "Offline",
        "Other",
        "Password",
        "Pool Idle Timeout",
        "Pool Max Size",
        "Pool Min Size",
        "Pool Wait Time",
        "Port",
        "Query Passthrough",
        "Readonly",
        "RTK",
        "Schema",
        "Server",
        "Session Variables",
        "SSH Auth Mode",
        "SSH Client Cert",
        "SSH Client Cert Password",
        "SSH Client Cert Subject",
        "SSH Client Cert Type",
        "SSH Password",
        "SSH Port",
        "SSH Server",
        "SSH Server Fingerprint",
        "SSH User",
        "SSL Client Cert",
        "SSL Client Cert Password",
        "SSL Client Cert Subject",
        "SSL Client Cert Type",
        "SSL Server Cert",
        "SSO Properties",
        "Tables",
        "Timeout",
        "Use Connection Pooling",
        "User",
        "Use SSH",
        "Use SSL",
        "Verbosity",
        "Views"
      });
    }

    /// <summary>
    /// A pure membership test that changes no state. It accepts either the compact form without
    /// spaces or the spaced display form of each of the settings listed by ListKeys. Unlike TryRead
    /// and TryWrite, it does not compare against the all-lower-case forms, so whether "authscheme"
    /// is accepted depends entirely on ValueComparer.Compare.
    /// </summary>
    public override bool HasValue(string name)
    {
      // Example: HasValue("AuthScheme") and HasValue("Auth Scheme") both return true through this
      // branch. "Auth_Scheme" matches neither literal and, unless the comparer equates them, ends
      // at the final false.
      if (ValueComparer.Compare(name, "AuthScheme") == 0 || ValueComparer.Compare(name, "Auth Scheme") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "AutoCache") == 0 || ValueComparer.Compare(name, "Auto Cache") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "BatchSize") == 0 || ValueComparer.Compare(name, "Batch Size") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "BrowsableSchemas") == 0 || ValueComparer.Compare(name, "Browsable Schemas") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "CacheConnection") == 0 || ValueComparer.Compare(name, "Cache Connection") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "CacheLocation") == 0 || ValueComparer.Compare(name, "Cache Location") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "CacheMetadata") == 0 || ValueComparer.Compare(name, "Cache Metadata") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "CacheProvider") == 0 || ValueComparer.Compare(name, "Cache Provider") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "CacheTolerance") == 0 || ValueComparer.Compare(name, "Cache Tolerance") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "ConnectionLifeTime") == 0 || ValueComparer.Compare(name, "Connection Life Time") == 0)
      {
        return true;
      }

      // For names that contain no space, the compact and display forms are the same text, so both
      // operands compare against one literal and only that spelling matches.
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

      if (ValueComparer.Compare(name, "Logfile") == 0 || ValueComparer.Compare(name, "Logfile") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "LogModules") == 0 || ValueComparer.Compare(name, "Log Modules") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "MaxLogFileCount") == 0 || ValueComparer.Compare(name, "Max Log File Count") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "MaxLogFileSize") == 0 || ValueComparer.Compare(name, "Max Log File Size") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "MaxRows") == 0 || ValueComparer.Compare(name, "Max Rows") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "Offline") == 0 || ValueComparer.Compare(name, "Offline") == 0)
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

      if (ValueComparer.Compare(name, "PoolIdleTimeout") == 0 || ValueComparer.Compare(name, "Pool Idle Timeout") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "PoolMaxSize") == 0 || ValueComparer.Compare(name, "Pool Max Size") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "PoolMinSize") == 0 || ValueComparer.Compare(name, "Pool Min Size") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "PoolWaitTime") == 0 || ValueComparer.Compare(name, "Pool Wait Time") == 0)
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

      if (ValueComparer.Compare(name, "Readonly") == 0 || ValueComparer.Compare(name, "Readonly") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "RTK") == 0 || ValueComparer.Compare(name, "RTK") == 0)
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

      if (ValueComparer.Compare(name, "UseConnectionPooling") == 0 || ValueComparer.Compare(name, "Use Connection Pooling") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "User") == 0 || ValueComparer.Compare(name, "User") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "UseSSH") == 0 || ValueComparer.Compare(name, "Use SSH") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "UseSSL") == 0 || ValueComparer.Compare(name, "Use SSL") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "Verbosity") == 0 || ValueComparer.Compare(name, "Verbosity") == 0)
      {
        return true;
      }

      if (ValueComparer.Compare(name, "Views") == 0 || ValueComparer.Compare(name, "Views") == 0)
      {
        return true;
      }

      // Reached only when no branch matched. No property is read or written on any path through
      // this method.
      return false;
    }

    /// <summary>
    /// Returns the current property value for a lower-case, space-free name such as
    /// "cachelocation". Ints and bools come back boxed, so the caller must unbox to the exact type:
    /// (int) for "batchsize", (bool) for "autocache", and a string for "port" or "verbosity".
    /// Display names such as "Cache Location" are not compared here, and neither are compact names
    /// such as "CacheLocation".
    /// </summary>
    public override bool TryRead(string name, out object value)
    {
      // The out parameter has to be assigned on every path. Setting it first means an unknown name
      // returns false with value left as null, and the caller can rely on that pairing.
      value = null;
      if (ValueComparer.Compare(name, "authscheme") == 0)
      {
        value = ServerName;

        return true;
      }

      if (ValueComparer.Compare(name, "autocache") == 0)
      {
        // IsEnabled is boxed as a bool, so a caller casting the result with (int) gets an
        // InvalidCastException. Unboxing only succeeds to the stored type.
        value = IsEnabled;

        return true;
      }

      if (ValueComparer.Compare(name, "batchsize") == 0)
      {
        value = Port;

        return true;
      }

      if (ValueComparer.Compare(name, "browsableschemas") == 0)
      {
        value = UserName;

        return true;
      }

      if (ValueComparer.Compare(name, "cacheconnection") == 0)
      {
        value = Password;

        return true;
      }

      if (ValueComparer.Compare(name, "cachelocation") == 0)
      {
        value = DatabaseName;

        return true;
      }

      if (ValueComparer.Compare(name, "cachemetadata") == 0)
      {
        value = IsCompressed;

        return true;
      }

      if (ValueComparer.Compare(name, "cacheprovider") == 0)
      {
        value = ProxyHost;

        return true;
      }

      if (ValueComparer.Compare(name, "cachetolerance") == 0)
      {
        // "cachetolerance" reads the property named Timeout, which holds 600 by default. This is
        // the opposite pairing from the "timeout" branch near the end.
        value = Timeout;

        return true;
      }

      if (ValueComparer.Compare(name, "connectionlifetime") == 0)
      {
        value = RetryCount;

        return true;
      }

      if (ValueComparer.Compare(name, "database") == 0)
      {
        value = Endpoint;

        return true;
      }

      if (ValueComparer.Compare(name, "emptytimestampisnull") == 0)
      {
        value = IsSecure;

        return true;
      }

      if (ValueComparer.Compare(name, "firewallpassword") == 0)
      {
        value = Region;

        return true;
      }

      if (ValueComparer.Compare(name, "firewallport") == 0)
      {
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
        value = AllowDelete;

        return true;
      }

      if (ValueComparer.Compare(name, "location") == 0)
      {
        value = SchemaName;

        return true;
      }

      if (ValueComparer.Compare(name, "logfile") == 0)
      {
        value = TablePrefix;

        return true;
      }

      if (ValueComparer.Compare(name, "logmodules") == 0)
      {
        value = LogPath;

        return true;
      }

      if (ValueComparer.Compare(name, "maxlogfilecount") == 0)
      {
        value = MaxItems;

        return true;
      }

      if (ValueComparer.Compare(name, "maxlogfilesize") == 0)
      {
        value = Culture;

        return true;
      }

      if (ValueComparer.Compare(name, "maxrows") == 0)
      {
        value = PageSize;

        return true;
      }

      if (ValueComparer.Compare(name, "offline") == 0)
      {
        value = IsReadOnly;

        return true;
      }

      if (ValueComparer.Compare(name, "other") == 0)
      {
        value = ContainerName;

        return true;
      }

      if (ValueComparer.Compare(name, "password") == 0)
      {
        value = Marker;

        return true;
      }

      if (ValueComparer.Compare(name, "poolidletimeout") == 0)
      {
        value = ThrottleLimit;

        return true;
      }

      if (ValueComparer.Compare(name, "poolmaxsize") == 0)
      {
        value = Attempts;

        return true;
      }

      if (ValueComparer.Compare(name, "poolminsize") == 0)
      {
        value = Interval;

        return true;
      }

      if (ValueComparer.Compare(name, "poolwaittime") == 0)
      {
        value = Version;

        return true;
      }

      if (ValueComparer.Compare(name, "port") == 0)
      {
        // "port" yields the string "39013" by default, not an int, because Label is string-typed.
        value = Label;

        return true;
      }

      if (ValueComparer.Compare(name, "querypassthrough") == 0)
      {
        value = IsDirty;

        return true;
      }

      if (ValueComparer.Compare(name, "readonly") == 0)
      {
        value = IsPaused;

        return true;
      }

      if (ValueComparer.Compare(name, "rtk") == 0)
      {
        value = Filter;

        return true;
      }

      if (ValueComparer.Compare(name, "schema") == 0)
      {
        value = Sort;

        return true;
      }

      if (ValueComparer.Compare(name, "server") == 0)
      {
        value = Query;

        return true;
      }

      if (ValueComparer.Compare(name, "sessionvariables") == 0)
      {
        value = Owner;

        return true;
      }

      if (ValueComparer.Compare(name, "sshauthmode") == 0)
      {
        value = Alias;

        return true;
      }

      if (ValueComparer.Compare(name, "sshclientcert") == 0)
      {
        value = Route;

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
        // "timeout" yields QueueDepth, a boxed int 30 by default, not the property named Timeout.
        value = QueueDepth;

        return true;
      }

      if (ValueComparer.Compare(name, "useconnectionpooling") == 0)
      {
        value = IsActive;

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

      if (ValueComparer.Compare(name, "verbosity") == 0)
      {
        value = TargetPath;

        return true;
      }

      if (ValueComparer.Compare(name, "views") == 0)
      {
        value = WorkingPath;

        return true;
      }

      // Unknown names leave value as the null assigned at the top and report false.
      return false;
    }

    /// <summary>
    /// Converts the incoming object with System.Convert to the property's type: ToString for
    /// strings, ToBoolean for bools and ToInt32 for ints. It then returns true. A failed conversion
    /// throws out of the method instead of returning false, and the target property keeps its
    /// previous value. An unknown name changes nothing and returns false. Only lower-case,
    /// space-free names are compared, as in TryRead.
    /// </summary>
    public override bool TryWrite(string name, object value)
    {
      if (ValueComparer.Compare(name, "authscheme") == 0)
      {
        // Convert.ToString of a null object returns an empty string, so writing null stores ""
        // rather than null, and the later ServerName.ToString() call in Apply still finds a
        // string.
        ServerName = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "autocache") == 0)
      {
        // Convert.ToBoolean accepts a bool, a number (non-zero gives true) or the strings "true"
        // and "false" in any letter case. "TRUE" stores true, null stores false, and the string
        // "1" or "yes" throws FormatException.
        IsEnabled = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "batchsize") == 0)
      {
        // Convert.ToInt32 parses "250" to 250 and rounds doubles to the nearest even number on a
        // tie, so 2.5 stores 2 and 3.5 stores 4. "3000000000" throws OverflowException, an empty
        // string throws FormatException and null stores 0. Port here holds "Batch Size".
        Port = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "browsableschemas") == 0)
      {
        UserName = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "cacheconnection") == 0)
      {
        Password = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "cachelocation") == 0)
      {
        DatabaseName = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "cachemetadata") == 0)
      {
        IsCompressed = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "cacheprovider") == 0)
      {
        ProxyHost = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "cachetolerance") == 0)
      {
        // "cachetolerance" writes the int property named Timeout. A caller who wants the "Timeout"
        // key must use "timeout", which writes QueueDepth.
        Timeout = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "connectionlifetime") == 0)
      {
        RetryCount = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "database") == 0)
      {
        Endpoint = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "emptytimestampisnull") == 0)
      {
        IsSecure = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "firewallpassword") == 0)
      {
        Region = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "firewallport") == 0)
      {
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
        AllowDelete = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "location") == 0)
      {
        SchemaName = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "logfile") == 0)
      {
        TablePrefix = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "logmodules") == 0)
      {
        LogPath = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "maxlogfilecount") == 0)
      {
        // No range check is applied, so any value Convert.ToInt32 accepts is stored, including
        // negatives such as "-1" or -5.
        MaxItems = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "maxlogfilesize") == 0)
      {
        // "maxlogfilesize" is stored verbatim as text, so "250MB", "abc" and the text form of a
        // number are all accepted without validation.
        Culture = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "maxrows") == 0)
      {
        PageSize = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "offline") == 0)
      {
        IsReadOnly = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "other") == 0)
      {
        ContainerName = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "password") == 0)
      {
        Marker = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "poolidletimeout") == 0)
      {
        ThrottleLimit = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "poolmaxsize") == 0)
      {
        Attempts = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "poolminsize") == 0)
      {
        Interval = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "poolwaittime") == 0)
      {
        Version = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "port") == 0)
      {
        // "port" goes through Convert.ToString rather than ToInt32. TryWrite("port", 30015) stores
        // "30015", and non-numeric text is also accepted because nothing checks it.
        Label = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "querypassthrough") == 0)
      {
        IsDirty = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "readonly") == 0)
      {
        IsPaused = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "rtk") == 0)
      {
        Filter = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "schema") == 0)
      {
        Sort = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "server") == 0)
      {
        Query = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "sessionvariables") == 0)
      {
        Owner = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "sshauthmode") == 0)
      {
        Alias = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "sshclientcert") == 0)
      {
        Route = Convert.ToString(value);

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
        // "sshport" is stored as text in the same way as "port", so an int argument such as 2222
        // becomes "2222".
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
        // "timeout" converts into QueueDepth. For example, "45" stores 45, while "4.5" as a string
        // throws FormatException because the string is parsed as an integer.
        QueueDepth = Convert.ToInt32(value);

        return true;
      }

      if (ValueComparer.Compare(name, "useconnectionpooling") == 0)
      {
        IsActive = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "user") == 0)
      {
        LockOwner = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "usessh") == 0)
      {
        IsRecursive = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "usessl") == 0)
      {
        IsDeleted = Convert.ToBoolean(value);

        return true;
      }

      if (ValueComparer.Compare(name, "verbosity") == 0)
      {
        // "verbosity" is stored as a string, so an int argument such as 3 is turned into "3" by
        // Convert.ToString.
        TargetPath = Convert.ToString(value);

        return true;
      }

      if (ValueComparer.Compare(name, "views") == 0)
      {
        WorkingPath = Convert.ToString(value);

        return true;
      }

      // An unknown name reaches this line without any property having been converted or assigned.
      return false;
    }

    /// <summary>
    /// Canonicalises a compact or spaced name to the spaced display name, for example
    /// "CacheLocation" or "Cache Location" to "Cache Location". That result is exactly the spelling
    /// ListKeys returns and HasKey compares, so GetValue followed by HasKey resets a setting given
    /// in either form. It changes no state.
    /// </summary>
    public override string GetValue(string name)
    {
      if (ValueComparer.Compare(name, "AuthScheme") == 0 || ValueComparer.Compare(name, "Auth Scheme") == 0)
      {
        // Example: GetValue("AuthScheme") returns "Auth Scheme", which HasKey then matches to
        // reset ServerName.
        return "Auth Scheme";
      }

      if (ValueComparer.Compare(name, "AutoCache") == 0 || ValueComparer.Compare(name, "Auto Cache") == 0)
      {
        return "Auto Cache";
      }

      if (ValueComparer.Compare(name, "BatchSize") == 0 || ValueComparer.Compare(name, "Batch Size") == 0)
      {
        return "Batch Size";
      }

      if (ValueComparer.Compare(name, "BrowsableSchemas") == 0 || ValueComparer.Compare(name, "Browsable Schemas") == 0)
      {
        return "Browsable Schemas";
      }

      if (ValueComparer.Compare(name, "CacheConnection") == 0 || ValueComparer.Compare(name, "Cache Connection") == 0)
      {
        return "Cache Connection";
      }

      if (ValueComparer.Compare(name, "CacheLocation") == 0 || ValueComparer.Compare(name, "Cache Location") == 0)
      {
        return "Cache Location";
      }

      if (ValueComparer.Compare(name, "CacheMetadata") == 0 || ValueComparer.Compare(name, "Cache Metadata") == 0)
      {
        return "Cache Metadata";
      }

      if (ValueComparer.Compare(name, "CacheProvider") == 0 || ValueComparer.Compare(name, "Cache Provider") == 0)
      {
        return "Cache Provider";
      }

      if (ValueComparer.Compare(name, "CacheTolerance") == 0 || ValueComparer.Compare(name, "Cache Tolerance") == 0)
      {
        return "Cache Tolerance";
      }

      if (ValueComparer.Compare(name, "ConnectionLifeTime") == 0 || ValueComparer.Compare(name, "Connection Life Time") == 0)
      {
        return "Connection Life Time";
      }

      // Single-word names map to themselves because the compact and display forms are the same
      // text.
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

      if (ValueComparer.Compare(name, "Logfile") == 0 || ValueComparer.Compare(name, "Logfile") == 0)
      {
        return "Logfile";
      }

      if (ValueComparer.Compare(name, "LogModules") == 0 || ValueComparer.Compare(name, "Log Modules") == 0)
      {
        return "Log Modules";
      }

      if (ValueComparer.Compare(name, "MaxLogFileCount") == 0 || ValueComparer.Compare(name, "Max Log File Count") == 0)
      {
        return "Max Log File Count";
      }

      if (ValueComparer.Compare(name, "MaxLogFileSize") == 0 || ValueComparer.Compare(name, "Max Log File Size") == 0)
      {
        return "Max Log File Size";
      }

      if (ValueComparer.Compare(name, "MaxRows") == 0 || ValueComparer.Compare(name, "Max Rows") == 0)
      {
        return "Max Rows";
      }

      if (ValueComparer.Compare(name, "Offline") == 0 || ValueComparer.Compare(name, "Offline") == 0)
      {
        return "Offline";
      }

      if (ValueComparer.Compare(name, "Other") == 0 || ValueComparer.Compare(name, "Other") == 0)
      {
        return "Other";
      }

      if (ValueComparer.Compare(name, "Password") == 0 || ValueComparer.Compare(name, "Password") == 0)
      {
        return "Password";
      }

      if (ValueComparer.Compare(name, "PoolIdleTimeout") == 0 || ValueComparer.Compare(name, "Pool Idle Timeout") == 0)
      {
        return "Pool Idle Timeout";
      }

      if (ValueComparer.Compare(name, "PoolMaxSize") == 0 || ValueComparer.Compare(name, "Pool Max Size") == 0)
      {
        return "Pool Max Size";
      }

      if (ValueComparer.Compare(name, "PoolMinSize") == 0 || ValueComparer.Compare(name, "Pool Min Size") == 0)
      {
        return "Pool Min Size";
      }

      if (ValueComparer.Compare(name, "PoolWaitTime") == 0 || ValueComparer.Compare(name, "Pool Wait Time") == 0)
      {
        return "Pool Wait Time";
      }

      if (ValueComparer.Compare(name, "Port") == 0 || ValueComparer.Compare(name, "Port") == 0)
      {
        return "Port";
      }

      if (ValueComparer.Compare(name, "QueryPassthrough") == 0 || ValueComparer.Compare(name, "Query Passthrough") == 0)
      {
        return "Query Passthrough";
      }

      if (ValueComparer.Compare(name, "Readonly") == 0 || ValueComparer.Compare(name, "Readonly") == 0)
      {
        return "Readonly";
      }

      if (ValueComparer.Compare(name, "RTK") == 0 || ValueComparer.Compare(name, "RTK") == 0)
      {
        return "RTK";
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

      if (ValueComparer.Compare(name, "UseConnectionPooling") == 0 || ValueComparer.Compare(name, "Use Connection Pooling") == 0)
      {
        return "Use Connection Pooling";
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

      if (ValueComparer.Compare(name, "Verbosity") == 0 || ValueComparer.Compare(name, "Verbosity") == 0)
      {
        return "Verbosity";
      }

      if (ValueComparer.Compare(name, "Views") == 0 || ValueComparer.Compare(name, "Views") == 0)
      {
        return "Views";
      }

      // An unrecognised name gives an empty string, not null, so callers detect "not a setting" by
      // checking for an empty result.
      return "";
    }

    /// <summary>
    /// Copies every setting into the table as text, but only where the table has no entry yet. This
    /// makes values already in the table take precedence over these properties, and it means Apply
    /// should run after Synchronize and any TryWrite calls. The presence check uses
    /// StringUtil.NormalizeKey of the compact name while the insert uses StringUtil.FormatKey.
    /// Whether a second call skips entries added by the first therefore depends on those two
    /// helpers producing keys the table treats as the same.
    /// </summary>
    public override void Apply(AttributeTable table)
    {
      if (!table.ContainsKey(StringUtil.NormalizeKey("AuthScheme")))
      {
        // Synchronize and TryWrite both leave a string in ServerName (TryWrite turns null into
        // ""), so this ToString call yields that same text.
        table.Put(StringUtil.FormatKey("AuthScheme"), ServerName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("AutoCache")))
      {
        // A bool's ToString gives "True" or "False" with a capital letter, so the default false is
        // written as "False". Convert.ToBoolean in TryWrite can read that text back.
        table.Put(StringUtil.FormatKey("AutoCache"), IsEnabled.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("BatchSize")))
      {
        // The property named Port holds "Batch Size", so the BatchSize entry receives its int as
        // text, "0" by default.
        table.Put(StringUtil.FormatKey("BatchSize"), Port.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("BrowsableSchemas")))
      {
        table.Put(StringUtil.FormatKey("BrowsableSchemas"), UserName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("CacheConnection")))
      {
        table.Put(StringUtil.FormatKey("CacheConnection"), Password.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("CacheLocation")))
      {
        table.Put(StringUtil.FormatKey("CacheLocation"), DatabaseName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("CacheMetadata")))
      {
        table.Put(StringUtil.FormatKey("CacheMetadata"), IsCompressed.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("CacheProvider")))
      {
        table.Put(StringUtil.FormatKey("CacheProvider"), ProxyHost.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("CacheTolerance")))
      {
        // The CacheTolerance entry receives the property named Timeout, "600" by default, not the
        // "Timeout" key's value.
        table.Put(StringUtil.FormatKey("CacheTolerance"), Timeout.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("ConnectionLifeTime")))
      {
        table.Put(StringUtil.FormatKey("ConnectionLifeTime"), RetryCount.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Database")))
      {
        table.Put(StringUtil.FormatKey("Database"), Endpoint.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("EmptyTimestampIsNull")))
      {
        table.Put(StringUtil.FormatKey("EmptyTimestampIsNull"), IsSecure.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("FirewallPassword")))
      {
        table.Put(StringUtil.FormatKey("FirewallPassword"), Region.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("FirewallPort")))
      {
        table.Put(StringUtil.FormatKey("FirewallPort"), BatchSize.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("FirewallServer")))
      {
        table.Put(StringUtil.FormatKey("FirewallServer"), Tenant.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("FirewallType")))
      {
        table.Put(StringUtil.FormatKey("FirewallType"), ClientId.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("FirewallUser")))
      {
        table.Put(StringUtil.FormatKey("FirewallUser"), ClientSecret.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("IncludeSystemObjects")))
      {
        table.Put(StringUtil.FormatKey("IncludeSystemObjects"), IsVerbose.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("IncludeTableTypes")))
      {
        table.Put(StringUtil.FormatKey("IncludeTableTypes"), AllowDelete.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Location")))
      {
        table.Put(StringUtil.FormatKey("Location"), SchemaName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Logfile")))
      {
        table.Put(StringUtil.FormatKey("Logfile"), TablePrefix.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("LogModules")))
      {
        table.Put(StringUtil.FormatKey("LogModules"), LogPath.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("MaxLogFileCount")))
      {
        // The negative default is written as "-1", and MaxRows below does the same with PageSize.
        table.Put(StringUtil.FormatKey("MaxLogFileCount"), MaxItems.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("MaxLogFileSize")))
      {
        table.Put(StringUtil.FormatKey("MaxLogFileSize"), Culture.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("MaxRows")))
      {
        table.Put(StringUtil.FormatKey("MaxRows"), PageSize.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Offline")))
      {
        table.Put(StringUtil.FormatKey("Offline"), IsReadOnly.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Other")))
      {
        table.Put(StringUtil.FormatKey("Other"), ContainerName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Password")))
      {
        table.Put(StringUtil.FormatKey("Password"), Marker.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("PoolIdleTimeout")))
      {
        table.Put(StringUtil.FormatKey("PoolIdleTimeout"), ThrottleLimit.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("PoolMaxSize")))
      {
        table.Put(StringUtil.FormatKey("PoolMaxSize"), Attempts.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("PoolMinSize")))
      {
        table.Put(StringUtil.FormatKey("PoolMinSize"), Interval.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("PoolWaitTime")))
      {
        table.Put(StringUtil.FormatKey("PoolWaitTime"), Version.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Port")))
      {
        // The Port entry receives Label's text directly, "39013" by default, with no number
        // formatting involved because Label is already a string.
        table.Put(StringUtil.FormatKey("Port"), Label.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("QueryPassthrough")))
      {
        table.Put(StringUtil.FormatKey("QueryPassthrough"), IsDirty.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Readonly")))
      {
        table.Put(StringUtil.FormatKey("Readonly"), IsPaused.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("RTK")))
      {
        table.Put(StringUtil.FormatKey("RTK"), Filter.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Schema")))
      {
        table.Put(StringUtil.FormatKey("Schema"), Sort.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Server")))
      {
        table.Put(StringUtil.FormatKey("Server"), Query.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SessionVariables")))
      {
        table.Put(StringUtil.FormatKey("SessionVariables"), Owner.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHAuthMode")))
      {
        table.Put(StringUtil.FormatKey("SSHAuthMode"), Alias.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHClientCert")))
      {
        table.Put(StringUtil.FormatKey("SSHClientCert"), Route.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHClientCertPassword")))
      {
        table.Put(StringUtil.FormatKey("SSHClientCertPassword"), Token.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHClientCertSubject")))
      {
        table.Put(StringUtil.FormatKey("SSHClientCertSubject"), Scope.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHClientCertType")))
      {
        table.Put(StringUtil.FormatKey("SSHClientCertType"), Signature.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHPassword")))
      {
        table.Put(StringUtil.FormatKey("SSHPassword"), PrimaryKey.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHPort")))
      {
        table.Put(StringUtil.FormatKey("SSHPort"), PartitionKey.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHServer")))
      {
        table.Put(StringUtil.FormatKey("SSHServer"), MetaName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHServerFingerprint")))
      {
        table.Put(StringUtil.FormatKey("SSHServerFingerprint"), PropertyIndex.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSHUser")))
      {
        table.Put(StringUtil.FormatKey("SSHUser"), BlobName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSLClientCert")))
      {
        table.Put(StringUtil.FormatKey("SSLClientCert"), HashValue.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSLClientCertPassword")))
      {
        table.Put(StringUtil.FormatKey("SSLClientCertPassword"), EntityName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSLClientCertSubject")))
      {
        table.Put(StringUtil.FormatKey("SSLClientCertSubject"), DeltaToken.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSLClientCertType")))
      {
        table.Put(StringUtil.FormatKey("SSLClientCertType"), FolderName.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSLServerCert")))
      {
        table.Put(StringUtil.FormatKey("SSLServerCert"), VersionTag.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("SSOProperties")))
      {
        table.Put(StringUtil.FormatKey("SSOProperties"), ParentId.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Tables")))
      {
        table.Put(StringUtil.FormatKey("Tables"), ChecksumValue.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Timeout")))
      {
        // The Timeout entry receives QueueDepth, "30" by default. Code reading this entry should
        // not expect the 600 that is stored in the property named Timeout.
        table.Put(StringUtil.FormatKey("Timeout"), QueueDepth.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("UseConnectionPooling")))
      {
        table.Put(StringUtil.FormatKey("UseConnectionPooling"), IsActive.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("User")))
      {
        table.Put(StringUtil.FormatKey("User"), LockOwner.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("UseSSH")))
      {
        table.Put(StringUtil.FormatKey("UseSSH"), IsRecursive.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("UseSSL")))
      {
        table.Put(StringUtil.FormatKey("UseSSL"), IsDeleted.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Verbosity")))
      {
        // Verbosity is already a string, so the table gets "1" by default, or whatever text
        // TryWrite stored.
        table.Put(StringUtil.FormatKey("Verbosity"), TargetPath.ToString());
      }

      if (!table.ContainsKey(StringUtil.NormalizeKey("Views")))
      {
        // The last setting in the fixed order. After this, the table holds one entry for every
        // setting that was not already present before the call.
        table.Put(StringUtil.FormatKey("Views"), WorkingPath.ToString());
      }
    }
  }
}
