namespace SapHana.Metadata
{
    using System;
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a select result set.
    /// </summary>
    internal sealed class HanaDataResultSet : IResultSet, IMultipleResultSet, IWarningsSupport
    {
        /// <summary>
        /// The column value container.
        /// </summary>
        private ResultCursor cursor;
        /// <summary>
        /// The meta data.
        /// </summary>
		private EvdeFen.Sql.ColumnInfo[] metadata;
		/// <summary>
		/// The value converter.
		/// </summary>
		private DefaultNumberConverter converter; 
		/// <summary>
		/// The rows affected.
		/// </summary>
		private int rowsAffected;
        /// <summary>
        /// The warnings.
        /// </summary>
        private ItemList3<EvdeFen.Sql.SQLWarning> warnings;
        /// <summary>
        /// The reply reader.
        /// </summary>
        private PacketReader reader;
        /// <summary>
        /// The session.
        /// </summary>
        private HanaSession session;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaDataResultSet"/> class.
        /// </summary>
        /// <param name="cursor">
        /// The cursor.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="reader">
        /// The reply reader.
        /// </param>
        /// <param name="metadata">
        /// The columns.
        /// </param>
        /// <param name="mode">
        /// The result set mode.
        /// </param>
        /// <param name="rowsAffected">
        /// The rows affected.
        /// </param>
        public HanaDataResultSet(ResultCursor cursor, HanaSession session, PacketReader reader, EvdeFen.Sql.ColumnInfo[] metadata, ResultSetMode mode, int rowsAffected)
        {
            // A null cursor means the statement returned no rows: Next then returns false and
            // Close does nothing.
            this.cursor = cursor;
            this.session = session;
            this.reader = reader;
            this.metadata = metadata;
            // The converter depends on the result set mode and is used only by the typed GetValue.
            this.converter = new DefaultNumberConverter(mode);
            this.rowsAffected = rowsAffected;
        }

        /// <summary>
        /// Moves to the previous row.
        ///
        /// Description:
        ///     Always return false because the query performs scroll forward.
        /// </summary>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Previous()
        {
            return false;
        }

        /// <summary>
        /// Moves to the next row.
        /// </summary>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Next()
        {
            if (this.cursor == null)
            {
                return false;
            }

            // While the reader's last part is a FetchPart, rows are advanced through that part;
            // otherwise the cursor fetches them.
            Part part = reader.GetLastPart();
            if (part is FetchPart)
            {
                return ((FetchPart)part).SkipPadding();
            }

            return this.cursor.Fetch();
        }

        /// <summary>
        /// Moves to the given row.
        ///
        /// Description:
        ///     Always return false because the query performs scroll forward.
        /// </summary>
        /// <param name="reference">
        /// The step position.
        /// </param>
        /// <returns>
        /// Whether the operation is successful.
        /// </returns>
        public bool Absolute(int reference)
        {
            return false;
        }

        /// <summary>
        /// Closes the result set.
        ///
        /// Description:
        ///     Closes the cursor and skips the rest of the reply.
        /// </summary>
        public void Close()
        {
            if (this.cursor != null && !this.cursor.IsClosed())
            {
                // A reply already attached to the cursor's statement means the whole reply has
                // been read; only otherwise are the unread parts skipped.
                bool hasFetchedAllRows = this.cursor.GetStatement() != null && this.cursor.GetStatement().GetReply() != null;
                this.cursor.Close();

                if (!hasFetchedAllRows && reader != null)
                {
                    reader.SkipRemaining();
                }

                // Both references are cleared, so a second Close does nothing and NextResult
                // returns false afterwards.
                reader = null;
                this.cursor = null;
            }
        }
        
        /// <summary>
        /// Returns all the columns in the result set.
        /// </summary>
        /// <returns>
        /// The columns in the result set.
        /// </returns>
        public EvdeFen.Sql.ColumnInfo[] GetMetadata()
        {
            return this.metadata;
        }

        /// <summary>
        /// Gets the value of the column.
        /// </summary>
        /// <param name="columnIndex">
        /// The column position.
        /// </param>
        /// <returns>
        /// The column value.
        /// </returns>
        public object GetValue(int columnIndex)
        {
            // There is no null check, so calling this after Close throws a NullReferenceException.
            return this.cursor.GetValue(columnIndex);
        }

        /// <summary>
        /// Gets the value of the column with the given SQL type.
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
            object y = this.cursor.GetValue(columnIndex);

            // A requested type equal to the column type returns the raw value, except type 2,
            // which is always passed through GetValueAsByte.
            if (column == this.metadata[columnIndex].GetDataType() && column != 2)
            {
                return y;
            }

            switch (column)
            {
                case 16: /* LongChar */
                    return this.converter.GetValueAsString(y, null);
                case 3: /* Boolean */
                    return this.converter.GetValueAsBoolean(y, false);
                case 15: /* SmallFloat */
                    return this.converter.GetValueAsFloat(y, 0F);
                case 8: /* Double */
                    return this.converter.GetValueAsDouble(y, 0D);
                case 2: /* Byte */
                    return this.converter.GetValueAsByte(y, 0);
                case 10: /* Int16 */
                    // The int result is narrowed by a cast; in an unchecked context a value of
                    // 40000 becomes -25536.
                    return (short)this.converter.GetValueAsInt(y, 0);
                case 11: /* Int32 */
                    return this.converter.GetValueAsInt(y, 0);
                case 12: /* Int64 */
                    return this.converter.GetValueAsLong(y, 0L);
                // Types 5, 6 and 17 share the same conversion.
                case 5:
                case 6:
                case 17:
                    return this.converter.GetValueAsRSBDateTime(y, null);
                case 7: /* Decimal */
                    return this.converter.GetValueAsDecimal(y, decimal.Zero);
                default:
                    return y;
            }
        }

        /// <summary>
        /// Gets the number of columns in the result set.
        /// </summary>
        /// <returns>
        /// The num of columns.
        /// </returns>
        public int GetColumnCount()
        {
            return this.metadata.Length;
        }

        /// <summary>
        /// Gets the number of rows affected by the query.
        /// </summary>
        /// <returns>
        /// The num of rows.
        /// </returns>
        public int GetRowsAffected()
        {
            // A rows-affected count is reported only when there are no columns; a result with
            // columns reports -1.
            if (this.metadata.Length == 0)
            {
                return this.rowsAffected;
            }

            return -1;
        }
        
        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="watcher">
        /// The watcher.
        /// </param>
        public void AddNextPageWatcher(INextPageWatcher watcher)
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
            // Null until SetWarnings is called; the returned list is the same instance, so
            // clearing it also clears it here.
            return warnings;
        }

        /// <summary>
        /// Sets the warnings.
        /// </summary>
        /// <param name="warnings">
        /// The warnings.
        /// </param>
        public void SetWarnings(ItemList3<SQLWarning> warnings)
        {
            this.warnings = warnings;
        }

        /// <summary>
        /// Clears all the warnings associated with this result set.
        /// </summary>
        public void ClearWarnings()
        {
            if (warnings != null)
            {
                warnings.Clear();
            }
        }
        
        /// <summary>
        /// Moves to the next result set.
        /// </summary>
        /// <returns>
        /// Whether the next result set is available.
        /// </returns>
        public bool NextResult()
        {
            // After Close the reader is null, so no further result is offered.
            if (this.reader == null)
            {
                return false;
            }

            Part part = this.reader.GetLastPart();
            if (part is FetchPart)
            {
                ((FetchPart)part).Finish();
            }

            // The current cursor is closed before the next parts are read, even when no further
            // result follows.
            if (this.cursor != null)
            {
                this.cursor.Close();
            }

            FieldDescriptorsPart descriptors = null;
            BinaryPart data = null;

            // The descriptors must come first and the data part next; each check consumes a part
            // even when its kind does not match, so an out-of-order reply yields false.
            if (this.reader.ReadNextPart() && this.reader.GetLastPart() is FieldDescriptorsPart)
            {
                descriptors = (FieldDescriptorsPart)this.reader.GetLastPart();
            }

            if (this.reader.ReadNextPart() && this.reader.GetLastPart() is BinaryPart)
            {
                data = (BinaryPart)this.reader.GetLastPart();
            }

            if (data != null && descriptors != null)
            {
                // The metadata is replaced as well, so GetColumnCount and the typed GetValue
                // follow the new result.
                this.cursor = new ResultCursor(this.session, data.GetData(), descriptors.Finish(), null);
                this.cursor.SetStatement(new ResultSetCursor(this.session, descriptors.Finish()));
                this.metadata = MetadataProvider.ToColumnInfos(descriptors.Finish());
                return true;
            }

            // On false the closed cursor stays in place and the previous metadata is kept.
            return false;
        }

        /// <summary>
        /// Returns whether the result set is the result of a stored procedure.
        /// </summary>
        /// <returns>
        /// Whether the result set is the result of a stored procedure.
        /// </returns>
        public bool IsSPResult()
        {
            return PartLocator.HasRowsFlag(this.reader);
        }
    }
}
