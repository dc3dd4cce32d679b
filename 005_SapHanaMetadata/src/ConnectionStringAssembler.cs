using System.Text;
using System.Text.RegularExpressions;

namespace SapHana.Metadata {
  /// <summary>
  /// Writes pairs as "name=value;name=value", the form ConnectionStringParser and
  /// DbConnectionStringBuilder read back: '=' in a name is doubled, and a value holding quotes,
  /// '=', ';', whitespace or control characters is quoted ('\'' when it holds '"' only, else '"'
  /// with '"' doubled). A null value is written as empty.
  /// </summary>
  internal sealed class ConnectionStringAssembler {
    private static readonly Regex plainValue = new Regex("^[^\"'=;\\s\\p{Cc}]*$");
    private readonly StringBuilder text = new StringBuilder();

    public void Add(string key, string value) {
      if (this.text.Length > 0) {
        this.text.Append(';');
      }
      this.text.Append((key ?? "").Replace("=", "==")).Append('=');
      value = value ?? "";
      if (plainValue.IsMatch(value)) {
        this.text.Append(value);
      } else if (value.IndexOf('"') >= 0 && value.IndexOf('\'') < 0) {
        this.text.Append('\'').Append(value).Append('\'');
      } else {
        this.text.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
      }
    }

    public string Build() {
      return this.text.ToString();
    }
  }
}
