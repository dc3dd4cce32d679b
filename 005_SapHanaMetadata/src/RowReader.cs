namespace SapHana.Metadata {
  using System;
  using EvdeFen.Sql;

  /// <summary>
  /// Reads the rows and columns of a result from the data source.
  /// </summary>
  internal abstract class RowReader {
    public abstract bool HasRows();

    public abstract String[] GetColumnNames();

    /// <summary>
    /// May return null, which means the reader does not know the key columns.
    /// </summary>
    public abstract String[] GetKeyColumnNames();

    public abstract int GetOrdinal(String columnName);

    public abstract int GetFieldCount();

    public abstract bool IsNullAt(int i);

    public abstract String GetStringAt(int i);

    /// <summary>
    /// Returns the number of bytes copied into buffer starting at index.
    /// </summary>
    public abstract int ReadBytes(int columnIndex, byte[] buffer, int index, int length);

    public abstract void Close();

    protected RowReader() {
    }
  }
}
