namespace SapHana.Metadata {
  /// <summary>
  /// Walks the settings of one catalog: C moves to the next setting and returns false after the
  /// last one; H(k) reads field k of the current setting.
  /// </summary>
  internal sealed class Connector {
    private const int FieldCount = 19;
    private readonly string[] rows;
    private int current = -1;

    public Connector(ConnectionPropertiesBase properties) {
      this.rows = properties.GetPropertyRows();
    }

    public bool C() {
      if ((this.current + 2) * FieldCount > this.rows.Length) {
        return false;
      }
      this.current++;
      return true;
    }

    public string H(int field) {
      return this.rows[this.current * FieldCount + field];
    }
  }
}
