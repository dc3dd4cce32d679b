/*
 * Provides an abstract settings provider with a large set of connection, sync and entity fields,
 * plus a factory that picks a concrete provider from a subtype string. CompositeSyncProvider joins
 * two providers behind the same abstract API. Queries go to the principal first and reach the
 * second only when the principal gives no answer. Synchronize and Apply run on both, principal
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SapHana.Metadata {
  internal abstract class SyncProvider {
    protected internal string ServerName;
    protected internal bool IsEnabled;
    protected internal int Port;
    protected internal string UserName;
    protected internal string Password;
    protected internal string DatabaseName;
    protected internal bool IsCompressed;
    protected internal string ProxyHost;
    protected internal int Timeout;
    protected internal int RetryCount;
    protected internal string Endpoint;
    protected internal bool IsSecure;
    protected internal string Region;
    protected internal int BatchSize;
    protected internal string Tenant;
    protected internal string ClientId;
    protected internal string ClientSecret;
    protected internal bool IsVerbose;
    protected internal bool AllowDelete;
    protected internal string SchemaName;
    protected internal string TablePrefix;
    protected internal string LogPath;
    protected internal int MaxItems;
    protected internal string Culture;
    protected internal int PageSize;
    protected internal bool IsReadOnly;
    protected internal string ContainerName;
    protected internal string Marker;
    protected internal int ThrottleLimit;
    protected internal int Attempts;
    protected internal int Interval;
    protected internal int Version;
    protected internal string Label;
    protected internal bool IsDirty;
    protected internal bool IsPaused;
    protected internal string Filter;
    protected internal string Sort;
    protected internal string Query;
    protected internal string Owner;
    protected internal string Alias;
    protected internal string Route;
    protected internal string Token;
    protected internal string Scope;
    protected internal string Signature;
    protected internal string PrimaryKey;
    protected internal string PartitionKey;
    protected internal string MetaName;
    protected internal string PropertyIndex;
    protected internal string BlobName;
    protected internal string HashValue;
    protected internal string EntityName;
    protected internal string DeltaToken;
    protected internal string FolderName;
    protected internal string VersionTag;
    protected internal string ParentId;
    protected internal string ChecksumValue;
    protected internal int QueueDepth;
    protected internal bool IsActive;
    protected internal string LockOwner;
    protected internal bool IsRecursive;
    protected internal bool IsDeleted;
    protected internal string TargetPath;
    protected internal string WorkingPath;

    protected StringComparer ValueComparer = StringComparer.OrdinalIgnoreCase;

    protected SyncProvider() { }

    /// <summary>
    /// The subtype is matched case-insensitively under the current culture. A null or unknown
    /// subtype matches nothing, so it falls through to a plain SapHanaConnectionSettings. For
    /// example, "CloudHub" returns a composite whose principal is ConnectionSettings.
    /// </summary>
    public static SyncProvider CreateFor(string subType) {
      if ("datahubh".Equals(subType, StringComparison.CurrentCultureIgnoreCase) ||
          "cloudhub".Equals(subType, StringComparison.CurrentCultureIgnoreCase)) {
        // SapHanaConnectionSettings goes second, so it only answers lookups that the
        // ConnectionSettings instance does not satisfy.
        return new CompositeSyncProvider(new ConnectionSettings(), new SapHanaConnectionSettings());
      }

      if ("synch".Equals(subType, StringComparison.CurrentCultureIgnoreCase) ||
          "sync".Equals(subType, StringComparison.CurrentCultureIgnoreCase) ||
          "datasync".Equals(subType, StringComparison.CurrentCultureIgnoreCase)) {
        // This is the same layering as above, but with ConnectionSettings2 as the principal.
        return new CompositeSyncProvider(new ConnectionSettings2(), new SapHanaConnectionSettings());
      }

      return new SapHanaConnectionSettings();
    }

    public abstract void Synchronize();
    public abstract bool HasKey(string propStr);
    public abstract List<string> ListKeys();
    public abstract bool HasValue(string propStr);
    public abstract bool TryRead(string p, out object r);
    public abstract bool TryWrite(string p, object val);
    public abstract string GetValue(string propStr);
    public abstract void Apply(AttributeTable c);
  }

  /// <summary>
  /// Both inner providers are set once in the constructor and never replaced. The composite's own
  /// inherited fields are not read by any of its overrides.
  /// </summary>
  internal sealed class CompositeSyncProvider : SyncProvider {
    private SyncProvider principal;
    private SyncProvider second;

    public CompositeSyncProvider(SyncProvider first, SyncProvider second) {
      this.principal = first;
      this.second = second;
    }

    /// <summary>
    /// The order matters: if the principal throws, the second provider is never synchronized.
    /// </summary>
    public override void Synchronize() {
      this.principal.Synchronize();
      second.Synchronize();
    }

    /// <summary>
    /// The check short-circuits, so the second provider is not consulted once the principal reports
    /// the key.
    /// </summary>
    public override bool HasKey(string propStr) {
      return this.principal.HasKey(propStr) || second.HasKey(propStr);
    }

    public override List<string> ListKeys() {
      // Union drops duplicates with the default case-sensitive comparer and keeps the principal's
      // order first. For example, ["A","b"] and ["b","B"] give ["A","b","B"].
      return this.principal.ListKeys().Union(second.ListKeys()).ToList();
    }

    public override bool HasValue(string propStr) {
      return this.principal.HasValue(propStr) || second.HasValue(propStr);
    }

    /// <summary>
    /// If the principal fails, r is overwritten by the second call. When both fail, r holds
    /// whatever the second provider assigned.
    /// </summary>
    public override bool TryRead(string p, out object r) {
      if (this.principal.TryRead(p, out r)) {
        return true;
      }

      if (second.TryRead(p, out r)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The value is written only to the first provider that accepts it, never to both. A later read
    /// of the same key from the second provider may therefore still see its old value.
    /// </summary>
    public override bool TryWrite(string p, object val) {
      if (this.principal.TryWrite(p, val)) {
        return true;
      }

      if (second.TryWrite(p, val)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// An empty string from the principal is treated as missing, just like null. The result can
    /// still be null or empty if the second provider has nothing either.
    /// </summary>
    public override string GetValue(string propStr) {
      var str = this.principal.GetValue(propStr);
      if (string.IsNullOrEmpty(str)) {
        str = second.GetValue(propStr);
      }

      return str;
    }

    /// <summary>
    /// Both providers apply to the same table, with the principal going first.
    /// </summary>
    public override void Apply(AttributeTable c) {
      this.principal.Apply(c);
      second.Apply(c);
    }
  }
}
