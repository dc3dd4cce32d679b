/*
 * Holds a fixed set of 28 named connection options and translates between three spellings of each
 * option's name: a spaced display name, a compact name and a lowercase name. Synchronize loads
 * every option's default into base-class properties, and HasKey resets one option to that default
 * by its display name. TryRead and TryWrite get or set the current value by lowercase name,
 * converting input with System.Convert. GetValue and HasValue map display or compact spellings to
 * the display name, and Apply copies current values into an AttributeTable only for keys it does
 * not already hold. The same name-to-property pairing is repeated in every method, so adding or
 * renaming an option means editing each of them in step.
 */
using System;
using System.Collections.Generic;

namespace SapHana.Metadata {
  /// <summary>
  /// Each option is kept in a base-class property whose name differs from the option's name. For
  /// example, "Auth Scheme" is kept in ServerName, "Port" in Label and "Timeout" in QueueDepth, so
  /// find the pairing in Synchronize or TryRead rather than guessing from the property name.
  /// </summary>
  internal sealed class ConnectionSettings : SyncProvider {
    /// <summary>
    /// Assigns the defaults of all 28 options at once and overwrites anything TryWrite stored
    /// earlier. These values match the ones HasKey restores one option at a time, so a changed
    /// default has to be changed in both places.
    /// </summary>
    public override void Synchronize() {
      ServerName = "Password";
      UserName = "";
      Endpoint = "";
      IsSecure = true;
      IsVerbose = false;
      // PageSize holds "Max Rows" and defaults to -1. TryWrite later accepts any Int32 here, with
      // no range check.
      PageSize = -1;
      Marker = "";
      // The Port default is the string "39013", and the SSH Port default on PartitionKey is the
      // string "22". Both are kept as text, so TryRead returns a string and TryWrite accepts any
      // value through Convert.ToString.
      Label = "39013";
      Sort = "";
      Query = "";
      Owner = "";
      Alias = "Password";
      Route = "";
      Token = "";
      Scope = "*";
      // Signature holds "SSH Client Cert Type" with default "PEMKEY_BLOB", and Scope holds "SSH
      // Client Cert Subject" with default "*".
      Signature = "PEMKEY_BLOB";
      PrimaryKey = "";
      PartitionKey = "22";
      MetaName = "";
      PropertyIndex = "";
      BlobName = "";
      VersionTag = "";
      ParentId = "";
      // QueueDepth holds "Timeout" as an int with default 30. It and PageSize are the only integer
      // options, and IsSecure, IsVerbose, IsRecursive and IsDeleted are the only booleans; every
      // other option is a string.
      QueueDepth = 30;
      LockOwner = "";
      IsRecursive = false;
      // IsDeleted holds "Use SSL" with default true, while IsRecursive holds "Use SSH" with
      // default false.
      IsDeleted = true;
      TargetPath = "1";
    }

    /// <summary>
    /// Matches c against the display names only (the spaced forms that ListKeys returns). On a
    /// match it resets that one option to its default and returns true; it neither reports nor
    /// keeps the current value. For example, HasKey("SSH Port") sets PartitionKey back to "22". An
    /// unknown name returns false and changes nothing.
    /// </summary>
    public override bool HasKey(String c) {
      // Checks run top to bottom and the first match returns, so an unknown name costs all 28
      // comparisons before the final false.
      if (ValueComparer.Compare(c, "Auth Scheme") == 0) {
        ServerName = "Password";
        return true;
      }
      if (ValueComparer.Compare(c, "Browsable Schemas") == 0) {
        UserName = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Database") == 0) {
        Endpoint = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Empty Timestamp Is Null") == 0) {
        IsSecure = true;
        return true;
      }
      if (ValueComparer.Compare(c, "Include System Objects") == 0) {
        IsVerbose = false;
        return true;
      }
      if (ValueComparer.Compare(c, "Max Rows") == 0) {
        PageSize = -1;
        return true;
      }
      if (ValueComparer.Compare(c, "Password") == 0) {
        Marker = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Port") == 0) {
        Label = "39013";
        return true;
      }
      if (ValueComparer.Compare(c, "Schema") == 0) {
        Sort = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Server") == 0) {
        Query = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Session Variables") == 0) {
        Owner = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Auth Mode") == 0) {
        Alias = "Password";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Client Cert") == 0) {
        Route = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Client Cert Password") == 0) {
        Token = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Client Cert Subject") == 0) {
        Scope = "*";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Client Cert Type") == 0) {
        Signature = "PEMKEY_BLOB";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Password") == 0) {
        PrimaryKey = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Port") == 0) {
        PartitionKey = "22";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Server") == 0) {
        MetaName = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH Server Fingerprint") == 0) {
        PropertyIndex = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSH User") == 0) {
        BlobName = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSL Server Cert") == 0) {
        VersionTag = "";
        return true;
      }
      if (ValueComparer.Compare(c, "SSO Properties") == 0) {
        ParentId = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Timeout") == 0) {
        QueueDepth = 30;
        return true;
      }
      if (ValueComparer.Compare(c, "User") == 0) {
        LockOwner = "";
        return true;
      }
      if (ValueComparer.Compare(c, "Use SSH") == 0) {
        IsRecursive = false;
        return true;
      }
      if (ValueComparer.Compare(c, "Use SSL") == 0) {
        IsDeleted = true;
        return true;
      }
      if (ValueComparer.Compare(c, "Verbosity") == 0) {
        TargetPath = "1";
        return true;
      }
      // Reached only when c matched none of the 28 display names; no property was touched.
      return false;
    }

    /// <summary>
    /// Builds a new list on each call, holding the 28 display names in the same order as the checks
    /// in HasKey, HasValue and GetValue. Callers may change the returned list without affecting
    /// this instance.
    /// </summary>
    public override List<String> ListKeys() {
      return new List<String>{"Auth Scheme","Browsable Schemas","Database","Empty Timestamp Is Null","Include System Objects","Max Rows","Password","Port","Schema","Server","Session Variables","SSH Auth Mode","SSH Client Cert","SSH Client Cert Password","SSH Client Cert Subject","SSH Client Cert Type","SSH Password","SSH Port","SSH Server","SSH Server Fingerprint","SSH User","SSL Server Cert","SSO Properties","Timeout","User","Use SSH","Use SSL","Verbosity"};
    }

    /// <summary>
    /// Answers whether c names a known option, accepting either the compact spelling such as
    /// "SSHClientCertType" or the display spelling "SSH Client Cert Type". It reads and changes no
    /// property. Options whose two spellings are the same, such as "Database", "Port" or "Timeout",
    /// are compared against identical text on both sides of the or.
    /// </summary>
    public override bool HasValue(String c) {
      if (ValueComparer.Compare(c, "AuthScheme") == 0 || ValueComparer.Compare(c, "Auth Scheme") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "BrowsableSchemas") == 0 || ValueComparer.Compare(c, "Browsable Schemas") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Database") == 0 || ValueComparer.Compare(c, "Database") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "EmptyTimestampIsNull") == 0 || ValueComparer.Compare(c, "Empty Timestamp Is Null") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "IncludeSystemObjects") == 0 || ValueComparer.Compare(c, "Include System Objects") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "MaxRows") == 0 || ValueComparer.Compare(c, "Max Rows") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Password") == 0 || ValueComparer.Compare(c, "Password") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Port") == 0 || ValueComparer.Compare(c, "Port") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Schema") == 0 || ValueComparer.Compare(c, "Schema") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Server") == 0 || ValueComparer.Compare(c, "Server") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SessionVariables") == 0 || ValueComparer.Compare(c, "Session Variables") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHAuthMode") == 0 || ValueComparer.Compare(c, "SSH Auth Mode") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHClientCert") == 0 || ValueComparer.Compare(c, "SSH Client Cert") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHClientCertPassword") == 0 || ValueComparer.Compare(c, "SSH Client Cert Password") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHClientCertSubject") == 0 || ValueComparer.Compare(c, "SSH Client Cert Subject") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHClientCertType") == 0 || ValueComparer.Compare(c, "SSH Client Cert Type") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHPassword") == 0 || ValueComparer.Compare(c, "SSH Password") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHPort") == 0 || ValueComparer.Compare(c, "SSH Port") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHServer") == 0 || ValueComparer.Compare(c, "SSH Server") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHServerFingerprint") == 0 || ValueComparer.Compare(c, "SSH Server Fingerprint") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSHUser") == 0 || ValueComparer.Compare(c, "SSH User") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSLServerCert") == 0 || ValueComparer.Compare(c, "SSL Server Cert") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "SSOProperties") == 0 || ValueComparer.Compare(c, "SSO Properties") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Timeout") == 0 || ValueComparer.Compare(c, "Timeout") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "User") == 0 || ValueComparer.Compare(c, "User") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "UseSSH") == 0 || ValueComparer.Compare(c, "Use SSH") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "UseSSL") == 0 || ValueComparer.Compare(c, "Use SSL") == 0) {
        return true;
      }
      if (ValueComparer.Compare(c, "Verbosity") == 0 || ValueComparer.Compare(c, "Verbosity") == 0) {
        return true;
      }
      // False when neither spelling of any option matched. Whether a lowercase form such as
      // "sshport" matches depends on how ValueComparer.Compare compares text.
      return false;
    }

    /// <summary>
    /// Looks up the current value by the lowercase, space-free name, for example "sshport" or
    /// "emptytimestampisnull". It returns the value boxed as object: a string for most options, a
    /// bool for the four boolean ones, and an int for "maxrows" and "timeout".
    /// </summary>
    public override bool TryRead(string c, out object k) {
      // k is set to null first, so a caller sees null rather than some earlier value whenever the
      // method returns false.
      k = null;
      // Names are compared with ValueComparer.Compare, so whether "AuthScheme" or "AUTHSCHEME"
      // also matches depends on that comparer, not on this method.
      if (ValueComparer.Compare(c, "authscheme") == 0) {k = ServerName;
        return true;
      }
      if (ValueComparer.Compare(c, "browsableschemas") == 0) {k = UserName;
        return true;
      }
      if (ValueComparer.Compare(c, "database") == 0) {k = Endpoint;
        return true;
      }
      // Boxes a bool, so a caller must unbox to bool rather than cast to string. With the
      // defaults, k becomes true here.
      if (ValueComparer.Compare(c, "emptytimestampisnull") == 0) {k = IsSecure;
        return true;
      }
      if (ValueComparer.Compare(c, "includesystemobjects") == 0) {k = IsVerbose;
        return true;
      }
      // With the defaults this yields the boxed int -1 for "maxrows".
      if (ValueComparer.Compare(c, "maxrows") == 0) {k = PageSize;
        return true;
      }
      if (ValueComparer.Compare(c, "password") == 0) {k = Marker;
        return true;
      }
      if (ValueComparer.Compare(c, "port") == 0) {k = Label;
        return true;
      }
      if (ValueComparer.Compare(c, "schema") == 0) {k = Sort;
        return true;
      }
      if (ValueComparer.Compare(c, "server") == 0) {k = Query;
        return true;
      }
      if (ValueComparer.Compare(c, "sessionvariables") == 0) {k = Owner;
        return true;
      }
      if (ValueComparer.Compare(c, "sshauthmode") == 0) {k = Alias;
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcert") == 0) {k = Route;
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcertpassword") == 0) {k = Token;
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcertsubject") == 0) {k = Scope;
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcerttype") == 0) {k = Signature;
        return true;
      }
      if (ValueComparer.Compare(c, "sshpassword") == 0) {k = PrimaryKey;
        return true;
      }
      if (ValueComparer.Compare(c, "sshport") == 0) {k = PartitionKey;
        return true;
      }
      if (ValueComparer.Compare(c, "sshserver") == 0) {k = MetaName;
        return true;
      }
      if (ValueComparer.Compare(c, "sshserverfingerprint") == 0) {k = PropertyIndex;
        return true;
      }
      if (ValueComparer.Compare(c, "sshuser") == 0) {k = BlobName;
        return true;
      }
      if (ValueComparer.Compare(c, "sslservercert") == 0) {k = VersionTag;
        return true;
      }
      if (ValueComparer.Compare(c, "ssoproperties") == 0) {k = ParentId;
        return true;
      }
      if (ValueComparer.Compare(c, "timeout") == 0) {k = QueueDepth;
        return true;
      }
      if (ValueComparer.Compare(c, "user") == 0) {k = LockOwner;
        return true;
      }
      if (ValueComparer.Compare(c, "usessh") == 0) {k = IsRecursive;
        return true;
      }
      if (ValueComparer.Compare(c, "usessl") == 0) {k = IsDeleted;
        return true;
      }
      if (ValueComparer.Compare(c, "verbosity") == 0) {k = TargetPath;
        return true;
      }
      // No lowercase name matched, and k stays null.
      return false;
    }

    /// <summary>
    /// Stores k in the option named by its lowercase form, converting it with System.Convert to the
    /// property's type, and returns true as soon as a name matches. Convert.ToString turns a null k
    /// into an empty string, and Convert.ToBoolean and Convert.ToInt32 turn null into false and 0.
    /// Text that cannot be converted, such as "abc", throws FormatException instead of returning
    /// false, so false means only that the name is unknown.
    /// </summary>
    public override bool TryWrite(string c, object k) {
      if (ValueComparer.Compare(c, "authscheme") == 0) {ServerName = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "browsableschemas") == 0) {UserName = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "database") == 0) {Endpoint = Convert.ToString(k);
        return true;
      }
      // Convert.ToBoolean accepts "True" or "False" text in any letter case, and numeric values,
      // where nonzero gives true. Strings such as "yes" or "1" throw FormatException.
      if (ValueComparer.Compare(c, "emptytimestampisnull") == 0) {IsSecure = Convert.ToBoolean(k);
        return true;
      }
      if (ValueComparer.Compare(c, "includesystemobjects") == 0) {IsVerbose = Convert.ToBoolean(k);
        return true;
      }
      // Convert.ToInt32 parses "500" to 500, rounds a double such as 2.5 to 2 (to even), and
      // throws OverflowException outside the Int32 range. Nothing here rejects zero or negative
      // counts.
      if (ValueComparer.Compare(c, "maxrows") == 0) {PageSize = Convert.ToInt32(k);
        return true;
      }
      if (ValueComparer.Compare(c, "password") == 0) {Marker = Convert.ToString(k);
        return true;
      }
      // Port is stored as text, so an int 39013 becomes "39013", and nothing checks that the
      // stored text is numeric.
      if (ValueComparer.Compare(c, "port") == 0) {Label = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "schema") == 0) {Sort = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "server") == 0) {Query = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sessionvariables") == 0) {Owner = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshauthmode") == 0) {Alias = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcert") == 0) {Route = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcertpassword") == 0) {Token = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcertsubject") == 0) {Scope = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshclientcerttype") == 0) {Signature = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshpassword") == 0) {PrimaryKey = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshport") == 0) {PartitionKey = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshserver") == 0) {MetaName = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshserverfingerprint") == 0) {PropertyIndex = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sshuser") == 0) {BlobName = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "sslservercert") == 0) {VersionTag = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "ssoproperties") == 0) {ParentId = Convert.ToString(k);
        return true;
      }
      // Timeout follows the same Int32 conversion as maxrows, so "45" becomes 45 and a null k
      // becomes 0.
      if (ValueComparer.Compare(c, "timeout") == 0) {QueueDepth = Convert.ToInt32(k);
        return true;
      }
      if (ValueComparer.Compare(c, "user") == 0) {LockOwner = Convert.ToString(k);
        return true;
      }
      if (ValueComparer.Compare(c, "usessh") == 0) {IsRecursive = Convert.ToBoolean(k);
        return true;
      }
      if (ValueComparer.Compare(c, "usessl") == 0) {IsDeleted = Convert.ToBoolean(k);
        return true;
      }
      if (ValueComparer.Compare(c, "verbosity") == 0) {TargetPath = Convert.ToString(k);
        return true;
      }
      // An unknown name leaves every property untouched and returns false.
      return false;
    }

    /// <summary>
    /// Turns a compact or display spelling into the display name used by HasKey and ListKeys. For
    /// example, "SSHServerFingerprint" and "SSH Server Fingerprint" both return "SSH Server
    /// Fingerprint", so the result can be passed straight to HasKey. It returns a name, never an
    /// option's current value.
    /// </summary>
    public override String GetValue(String c) {
      if (ValueComparer.Compare(c, "AuthScheme") == 0 || ValueComparer.Compare(c, "Auth Scheme") == 0) {
        return "Auth Scheme";
      }
      if (ValueComparer.Compare(c, "BrowsableSchemas") == 0 || ValueComparer.Compare(c, "Browsable Schemas") == 0) {
        return "Browsable Schemas";
      }
      if (ValueComparer.Compare(c, "Database") == 0 || ValueComparer.Compare(c, "Database") == 0) {
        return "Database";
      }
      if (ValueComparer.Compare(c, "EmptyTimestampIsNull") == 0 || ValueComparer.Compare(c, "Empty Timestamp Is Null") == 0) {
        return "Empty Timestamp Is Null";
      }
      if (ValueComparer.Compare(c, "IncludeSystemObjects") == 0 || ValueComparer.Compare(c, "Include System Objects") == 0) {
        return "Include System Objects";
      }
      if (ValueComparer.Compare(c, "MaxRows") == 0 || ValueComparer.Compare(c, "Max Rows") == 0) {
        return "Max Rows";
      }
      if (ValueComparer.Compare(c, "Password") == 0 || ValueComparer.Compare(c, "Password") == 0) {
        return "Password";
      }
      if (ValueComparer.Compare(c, "Port") == 0 || ValueComparer.Compare(c, "Port") == 0) {
        return "Port";
      }
      if (ValueComparer.Compare(c, "Schema") == 0 || ValueComparer.Compare(c, "Schema") == 0) {
        return "Schema";
      }
      if (ValueComparer.Compare(c, "Server") == 0 || ValueComparer.Compare(c, "Server") == 0) {
        return "Server";
      }
      if (ValueComparer.Compare(c, "SessionVariables") == 0 || ValueComparer.Compare(c, "Session Variables") == 0) {
        return "Session Variables";
      }
      if (ValueComparer.Compare(c, "SSHAuthMode") == 0 || ValueComparer.Compare(c, "SSH Auth Mode") == 0) {
        return "SSH Auth Mode";
      }
      if (ValueComparer.Compare(c, "SSHClientCert") == 0 || ValueComparer.Compare(c, "SSH Client Cert") == 0) {
        return "SSH Client Cert";
      }
      if (ValueComparer.Compare(c, "SSHClientCertPassword") == 0 || ValueComparer.Compare(c, "SSH Client Cert Password") == 0) {
        return "SSH Client Cert Password";
      }
      if (ValueComparer.Compare(c, "SSHClientCertSubject") == 0 || ValueComparer.Compare(c, "SSH Client Cert Subject") == 0) {
        return "SSH Client Cert Subject";
      }
      if (ValueComparer.Compare(c, "SSHClientCertType") == 0 || ValueComparer.Compare(c, "SSH Client Cert Type") == 0) {
        return "SSH Client Cert Type";
      }
      if (ValueComparer.Compare(c, "SSHPassword") == 0 || ValueComparer.Compare(c, "SSH Password") == 0) {
        return "SSH Password";
      }
      if (ValueComparer.Compare(c, "SSHPort") == 0 || ValueComparer.Compare(c, "SSH Port") == 0) {
        return "SSH Port";
      }
      if (ValueComparer.Compare(c, "SSHServer") == 0 || ValueComparer.Compare(c, "SSH Server") == 0) {
        return "SSH Server";
      }
      if (ValueComparer.Compare(c, "SSHServerFingerprint") == 0 || ValueComparer.Compare(c, "SSH Server Fingerprint") == 0) {
        return "SSH Server Fingerprint";
      }
      if (ValueComparer.Compare(c, "SSHUser") == 0 || ValueComparer.Compare(c, "SSH User") == 0) {
        return "SSH User";
      }
      if (ValueComparer.Compare(c, "SSLServerCert") == 0 || ValueComparer.Compare(c, "SSL Server Cert") == 0) {
        return "SSL Server Cert";
      }
      if (ValueComparer.Compare(c, "SSOProperties") == 0 || ValueComparer.Compare(c, "SSO Properties") == 0) {
        return "SSO Properties";
      }
      if (ValueComparer.Compare(c, "Timeout") == 0 || ValueComparer.Compare(c, "Timeout") == 0) {
        return "Timeout";
      }
      if (ValueComparer.Compare(c, "User") == 0 || ValueComparer.Compare(c, "User") == 0) {
        return "User";
      }
      if (ValueComparer.Compare(c, "UseSSH") == 0 || ValueComparer.Compare(c, "Use SSH") == 0) {
        return "Use SSH";
      }
      if (ValueComparer.Compare(c, "UseSSL") == 0 || ValueComparer.Compare(c, "Use SSL") == 0) {
        return "Use SSL";
      }
      if (ValueComparer.Compare(c, "Verbosity") == 0 || ValueComparer.Compare(c, "Verbosity") == 0) {
        return "Verbosity";
      }
      // An unknown name gives an empty string, not null, so callers must test the length rather
      // than compare with null.
      return "";
    }

    /// <summary>
    /// Fills the attribute table c with the current value of each option as text, but only for
    /// options the table lacks, so entries already in c win over this object's values. Presence is
    /// tested with StringUtil.NormalizeKey of the compact name, while the entry is written under
    /// StringUtil.FormatKey of it. Whether an entry written by one call counts as present in a
    /// later call depends on how those two helpers and the table compare keys.
    /// </summary>
    public override void Apply(AttributeTable c) {
      // Options are handled in ListKeys order, and each check is independent, so a table that
      // already holds some keys receives only the missing ones.
      if (!c.ContainsKey(StringUtil.NormalizeKey("AuthScheme"))) {
        // ToString on a string property returns it unchanged. A null string property would throw
        // NullReferenceException here; TryWrite cannot produce one, because Convert.ToString turns
        // null into an empty string.
        c.Set(StringUtil.FormatKey("AuthScheme"), ServerName.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("BrowsableSchemas"))) {
        c.Set(StringUtil.FormatKey("BrowsableSchemas"), UserName.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Database"))) {
        c.Set(StringUtil.FormatKey("Database"), Endpoint.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("EmptyTimestampIsNull"))) {
        // Boolean options are written with bool.ToString, which gives "True" or "False" with a
        // capital first letter. With the defaults, EmptyTimestampIsNull is written as "True".
        c.Set(StringUtil.FormatKey("EmptyTimestampIsNull"), IsSecure.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("IncludeSystemObjects"))) {
        c.Set(StringUtil.FormatKey("IncludeSystemObjects"), IsVerbose.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("MaxRows"))) {
        // Integer options become decimal text, so the default PageSize is written as "-1" and the
        // default Timeout as "30".
        c.Set(StringUtil.FormatKey("MaxRows"), PageSize.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Password"))) {
        c.Set(StringUtil.FormatKey("Password"), Marker.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Port"))) {
        // Port is already a string, so its default is written as "39013" exactly as stored.
        c.Set(StringUtil.FormatKey("Port"), Label.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Schema"))) {
        c.Set(StringUtil.FormatKey("Schema"), Sort.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Server"))) {
        c.Set(StringUtil.FormatKey("Server"), Query.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SessionVariables"))) {
        c.Set(StringUtil.FormatKey("SessionVariables"), Owner.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHAuthMode"))) {
        c.Set(StringUtil.FormatKey("SSHAuthMode"), Alias.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHClientCert"))) {
        c.Set(StringUtil.FormatKey("SSHClientCert"), Route.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHClientCertPassword"))) {
        c.Set(StringUtil.FormatKey("SSHClientCertPassword"), Token.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHClientCertSubject"))) {
        c.Set(StringUtil.FormatKey("SSHClientCertSubject"), Scope.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHClientCertType"))) {
        c.Set(StringUtil.FormatKey("SSHClientCertType"), Signature.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHPassword"))) {
        c.Set(StringUtil.FormatKey("SSHPassword"), PrimaryKey.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHPort"))) {
        c.Set(StringUtil.FormatKey("SSHPort"), PartitionKey.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHServer"))) {
        c.Set(StringUtil.FormatKey("SSHServer"), MetaName.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHServerFingerprint"))) {
        c.Set(StringUtil.FormatKey("SSHServerFingerprint"), PropertyIndex.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSHUser"))) {
        c.Set(StringUtil.FormatKey("SSHUser"), BlobName.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSLServerCert"))) {
        c.Set(StringUtil.FormatKey("SSLServerCert"), VersionTag.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("SSOProperties"))) {
        c.Set(StringUtil.FormatKey("SSOProperties"), ParentId.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Timeout"))) {
        c.Set(StringUtil.FormatKey("Timeout"), QueueDepth.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("User"))) {
        c.Set(StringUtil.FormatKey("User"), LockOwner.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("UseSSH"))) {
        c.Set(StringUtil.FormatKey("UseSSH"), IsRecursive.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("UseSSL"))) {
        c.Set(StringUtil.FormatKey("UseSSL"), IsDeleted.ToString());
      }
      if (!c.ContainsKey(StringUtil.NormalizeKey("Verbosity"))) {
        // Verbosity is written last. Its default text is "1", the same string TryRead returns for
        // "verbosity".
        c.Set(StringUtil.FormatKey("Verbosity"), TargetPath.ToString());
      }
    }
  }
}
