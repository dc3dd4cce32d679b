/*
 * Stores one name and one value, both empty strings at first; each setter stores exactly what it
 * is given, null included.
 */
namespace SapHana.Metadata {
  /// <summary>An extra name/value parameter sent with OAuth requests (OAuthParamName/OAuthParamValue).</summary>
  internal sealed class OAuthParameter {
    private string name = "";
    private string value = "";

    public string GetName() {
      return this.name;
    }

    public void SetName(string name) {
      this.name = name;
    }

    public string GetValue() {
      return this.value;
    }

    public void SetValue(string value) {
      this.value = value;
    }
  }
}
