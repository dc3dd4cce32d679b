using System;

namespace SapHana.Metadata {
  /// <summary>
  /// Names the accepted entries of a connection property as one comma-separated list, for example
  /// "Password,OKTA".
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  internal sealed class CandidateValue : Attribute {
    public CandidateValue(string values) {
      this.Values = values;
    }

    public string Values { get; }
  }
}
