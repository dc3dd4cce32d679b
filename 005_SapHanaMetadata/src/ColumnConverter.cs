namespace SapHana.Metadata {
  using EvdeFen.Sql;

  /// <summary>
  /// Base class for reading the value of a column.
  /// </summary>
  internal abstract class ColumnConverter : ConverterBase {
    /// <summary>
    /// Reads the value for the specified column.
    /// </summary>
    /// <param name="connection">The connection being used</param>
    /// <param name="columnInfo">The column information</param>
    /// <param name="svc">The connection information</param>
    public abstract ColumnValue ReadColumn(DataConnection connection, ColumnInfo columnInfo, ConnectionInfo svc);

    /// <summary>
    /// Subclasses supply ReadColumn for each column type.
    /// </summary>
    protected ColumnConverter() {
    }
  }
}
