namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of an update result set.
    /// </summary>
    internal class HanaUpdateResultSet : IResultSet, IWarningsSupport
    {
        /// <summary>
        /// The update counts.
        /// </summary>
		private readonly int[] updateCounts; 
		/// <summary>
		/// The warnings.
		/// </summary>
		private ItemList3<SQLWarning> warnings;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaUpdateResultSet"/> class.
        /// </summary>
        /// <param name="value">
        /// The update counts.
        /// </param>
        public HanaUpdateResultSet(int[] value)
        {
            // The array is kept without copying, so GetUpdateCounts returns this same instance.
            updateCounts = value;
        }
        
        /// <summary>
        /// Moves to the previous row.
        ///
        /// Description:
        ///     Always return false because this is an update result set.
        /// </summary>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Previous()
        {
            // An update result has no rows, so no movement ever succeeds.
            return false;
        }

        /// <summary>
        /// Moves to the next row.
        ///
        /// Description:
        ///     Always return false because this is an update result set.
        /// </summary>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Next()
        {
            return false;
        }

        /// <summary>
        /// Moves to the given row.
        ///
        /// Description:
        ///     Always return false because this is an update result set.
        /// </summary>
        /// <param name="rowIndex">
        /// The step position.
        /// </param>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Absolute(int rowIndex)
        {
            return false;
        }

        /// <summary>
        /// Closes the result set.
        ///
        /// Description:
        ///     Does nothing since there are no resources to free.
        /// </summary>
        public void Close()
        {

        }

        /// <summary>
        /// Returns all the columns in the result set.
        /// 
        /// Description:
        ///     Return an empty column array since there are no columns.
        /// </summary>
        /// <returns>
        /// The columns in the result set.
        /// </returns>
        public EvdeFen.Sql.ColumnInfo[] GetMetadata()
        {
            // A new empty array on every call.
            return new EvdeFen.Sql.ColumnInfo[] {};
        }

        /// <summary>
        /// Gets the value of the column.
        ///
        /// Description:
        ///     Always return null since this is an update result set.
        /// </summary>
        /// <param name="columnIndex">
        /// The column position.
        /// </param>
        /// <returns>
        /// The column value.
        /// </returns>
        public object GetValue(int columnIndex)
        {
            // There are no column values to read.
            return null;
        }

        /// <summary>
        /// Gets the value of the column with the given SQL type.
        ///
        /// Description:
        ///     Always return null since this is an update result set.
        /// </summary>
        /// <param name="columnIndex">
        /// The column position.
        /// </param>
        /// <param name="column">
        /// The SQL type.
        /// </param>
        /// <returns>
        /// The column value.
        /// </returns>
        public object GetValue(int columnIndex, int column)
        {
            return null;
        }

        /// <summary>
        /// Gets the number of columns in the result set.
        /// 
        /// Description:
        ///     Return zero since this is an update result set.
        /// </summary>
        /// <returns>
        /// The num of columns.
        /// </returns>
        public int GetColumnCount()
        {
            return 0;
        }

        /// <summary>
        /// Gets the number of rows affected by the query.
        /// </summary>
        /// <returns>
        /// The num of rows.
        /// </returns>
        public int GetRowsAffected()
        {
            // Only the first count is reported: counts [3, 1] give 3; an empty array throws
            // IndexOutOfRangeException.
            return updateCounts[0];
        }

        /// <summary>
        /// Returns the rows affected.
        /// </summary>
        /// <returns>
        /// The rows affected.
        /// </returns>
        public int[] GetUpdateCounts()
        {
            // One entry per statement or per batched row, in send order.
            return updateCounts;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="watcher">
        /// The watcher.
        /// </param>
        public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
        {

        }

        /// <summary>
        /// Returns all the warnings associated with this result set.
        /// </summary>
        /// <returns>
        /// List of all SQLWarning objects associated with this result set.
        /// </returns>
        public System.Collections.Generic.List<EvdeFen.Sql.SQLWarning> GetWarnings()
        {
            // Null until SetWarnings is called.
            return warnings;
        }

        /// <summary>
        /// Sets the warnings.
        /// </summary>
        /// <param name="reference">
        /// The list.
        /// </param>
        public void SetWarnings(ItemList3<SQLWarning> reference)
        {
            this.warnings = reference;
        }

        /// <summary>
        /// Clears all the warnings associated with this result set.
        /// </summary>
        public void ClearWarnings()
        {
            // Clearing acts on the list passed to SetWarnings, so its other holders see it emptied
            // too.
            if (warnings != null)
            {
                warnings.Clear();
            }
        }
    }
}
