using System.Text;

namespace SapHana.Metadata {
  /// <summary>
  /// Reads "name=value" pairs one at a time, separated by ';' unless u sets another separator.
  /// Names and unquoted values are trimmed, "==" in a name stands for '='. A value may be quoted
  /// with '"' or '\'' (a doubled quote stands for itself); O(false) turns quoting off, so quote
  /// characters stay part of the value.
  /// </summary>
  internal sealed class ConnectionStringParser {
    private readonly string text;
    private int pos;
    private char separator = ';';
    private bool quoting = true;

    public ConnectionStringParser(string text) {
      this.text = text ?? "";
    }

    public void u(char separator) {
      this.separator = separator;
    }

    public void O(bool quoting) {
      this.quoting = quoting;
    }

    public ConnectionStringPair Next() {
      return this.O();
    }

    /// <summary>
    /// Returns the next pair, or null at the end of the text. Empty segments are skipped.
    /// </summary>
    public ConnectionStringPair O() {
      while (this.pos < this.text.Length && (this.text[this.pos] == this.separator || char.IsWhiteSpace(this.text[this.pos]))) {
        this.pos++;
      }
      if (this.pos >= this.text.Length) {
        return null;
      }
      StringBuilder name = new StringBuilder();
      bool hasValue = false;
      while (this.pos < this.text.Length && this.text[this.pos] != this.separator) {
        char c = this.text[this.pos++];
        if (c == '=') {
          if (this.pos < this.text.Length && this.text[this.pos] == '=') {
            this.pos++;
          } else {
            hasValue = true;
            break;
          }
        }
        name.Append(c);
      }
      string key = name.ToString().Trim();
      return new ConnectionStringPair(key.Length == 0 ? null : key, hasValue ? this.ReadValue() : null);
    }

    private string ReadValue() {
      while (this.pos < this.text.Length && this.text[this.pos] != this.separator && char.IsWhiteSpace(this.text[this.pos])) {
        this.pos++;
      }
      int start = this.pos;
      if (this.quoting && this.pos < this.text.Length && (this.text[this.pos] == '"' || this.text[this.pos] == '\'')) {
        char quote = this.text[this.pos++];
        StringBuilder value = new StringBuilder();
        while (this.pos < this.text.Length) {
          char c = this.text[this.pos++];
          if (c == quote) {
            if (this.pos < this.text.Length && this.text[this.pos] == quote) {
              this.pos++;
            } else {
              break;
            }
          }
          value.Append(c);
        }
        while (this.pos < this.text.Length && this.text[this.pos] != this.separator) {
          this.pos++;
        }
        return value.ToString();
      }
      while (this.pos < this.text.Length && this.text[this.pos] != this.separator) {
        this.pos++;
      }
      return this.text.Substring(start, this.pos - start).Trim();
    }
  }
}
