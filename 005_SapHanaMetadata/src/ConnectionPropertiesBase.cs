namespace SapHana.Metadata {
  /// <summary>
  /// A catalog of connection settings: one flat string array in which every setting takes 19
  /// consecutive fields (0 the name, 1 the display name, 2 the type, 3 the default, 5 the
  /// description, 8 "true" when the setting is documented, ...).
  /// </summary>
  internal abstract class ConnectionPropertiesBase {
    public abstract string[] GetPropertyRows();
  }
}
