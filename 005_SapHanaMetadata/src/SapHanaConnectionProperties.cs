using System.Collections.Generic;

namespace SapHana.Metadata {
  /// <summary>
  /// The catalog of the sync connector. None of the other catalogs lists its settings, so it is
  /// the "ado" catalog narrowed to them: a documented setting stays only when ConnectionSettings2
  /// (the sync connector's own settings) knows it; the hidden settings all stay.
  /// </summary>
  internal sealed class SapHanaConnectionProperties : ConnectionPropertiesBase {
    private string[] propertyRows;

    public override string[] GetPropertyRows() {
      if (this.propertyRows == null) {
        string[] all = ConnectionPropertyCatalog.Instance.GetPropertyRows();
        ConnectionSettings2 settings = new ConnectionSettings2();
        List<string> rows = new List<string>();
        for (int i = 0; i + 19 <= all.Length; i += 19) {
          if (all[i + 8] != "true" || settings.HasValue(all[i + 1])) {
            for (int k = 0; k < 19; k++) {
              rows.Add(all[i + k]);
            }
          }
        }
        this.propertyRows = rows.ToArray();
      }
      return this.propertyRows;
    }

    public static SapHanaConnectionProperties Instance = new SapHanaConnectionProperties();
  }
}
