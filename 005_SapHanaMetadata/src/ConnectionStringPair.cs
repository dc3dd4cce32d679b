namespace SapHana.Metadata {
  /// <summary>
  /// One name/value pair read by ConnectionStringParser. The key is null when the pair has no
  /// name, and the value is null when no '=' follows the name. H and p are the key, a the value.
  /// </summary>
  internal sealed class ConnectionStringPair {
    public ConnectionStringPair(string key, string value) {
      this.Key = key;
      this.Value = value;
    }

    public string Key { get; }
    public string Value { get; }
    public string H => this.Key;
    public string p => this.Key;
    public string a => this.Value;
  }
}
