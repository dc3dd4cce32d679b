namespace SapHana.Metadata {
  using System;
  using System.Collections.Generic;
  using EvdeFen.Sql;

  /// <summary>
  /// This class stores the key columns of a record in the data source.
  /// </summary>
  internal class KeyColumnSet {
    public string[] ColumnNames;

    public int[] ColumnIndexes;

    public readonly ColumnInfo[] Columns;

    /// <summary>
    /// Release any resources of this object that are now in use.
    /// </summary>
    public virtual void Clear() {
    }

    /// <summary>
    /// Release a specific column from this record info.
    /// </summary>
    public virtual void ClearAt(int columnIndex) {
    }

    /// <summary>
    /// Sets the key columns by their indexes.
    /// </summary>
    /// <param name="keys">Indexes of the key column(s)</param>
    public void SetIndexes(int[] keys) {
      // Each index must fall within Columns; the names are resolved from Columns, not from the
      // reader.
      this.ColumnIndexes = keys;
      this.ColumnNames = new String[this.ColumnIndexes.Length];
      for (int i = 0; i < this.ColumnIndexes.Length; i++) {
        this.ColumnNames[i] = this.Columns[this.ColumnIndexes[i]].GetColumnName();
      }
    }

    /// <summary>
    /// Loads the key columns from the reader.
    /// </summary>
    /// <param name="conn"></param>
    protected internal virtual void LoadFromReader(RowReader conn) {
      if(this.Columns == null) {
        return;
      }
      // Key names given by the reader take precedence; when it gives none, columns flagged as keys
      // are used. An empty name array yields no keys.
      String[] keyColumnNames = conn.GetKeyColumnNames();
      if(keyColumnNames == null) {
        this.SetIndexes(this.FindKeyColumns());
      }
      else {
        this.ColumnIndexes = new int[keyColumnNames.Length];
        for (int i = 0; i < keyColumnNames.Length; i++) {
          this.ColumnIndexes[i] = conn.GetOrdinal(keyColumnNames[i]);
        }
        this.SetIndexes(this.ColumnIndexes);
      }
    }

    private int[] FindKeyColumns() {
      List<int> list = new List<int>();
      for (int i = 0; i < this.Columns.Length; i++) {
        // Null entries in Columns are skipped, so the indexes returned are positions in Columns.
        if(this.Columns[i] != null && this.IsKeyColumn(this.Columns[i])) {
          list.Add(i);
        }
      }
      int[] array = new int[list.Count];
      for (int j = 0; j < list.Count; j++) {
        array[j] = list[j];
      }
      return array;
    }


    protected internal virtual bool IsKeyColumn(ColumnInfo column) {
      return column.GetIsKey();
    }
  }
}
