/*
 * Serves in-memory rows through the result-set cursor interface. The second constructor instead
 * carries only an affected-row count, with empty metadata and no rows. One rowIndex, starting at
 * -1 before the first row, is moved by Next, Previous and Absolute and read by GetValue and
 * GetColumnCount. Values come back as stored unless a different data type is requested, in which
 * case their string form is converted.
 */
using System;

namespace SapHana.Metadata
{
	internal class ListResultSet : ResultSetBase
	{
		private ItemList<ValueList> rows;

		private int rowIndex = -1;

		private int rowsAffected = -1;

		public ListResultSet(ConnectionWrapper connection, EvdeFen.Sql.ColumnInfo[] metadata, ItemList<ValueList> data)
			: base(connection, null)
		{
			jor = metadata;
			rows = data;
		}

		public ListResultSet(ConnectionWrapper connection, int rowsAffectedCount)
			: base(connection, null)
		{
			jor = new EvdeFen.Sql.ColumnInfo[0];
			rowsAffected = rowsAffectedCount;
		}

		public void Reset()
		{
			K();
		}

		public override int CountRows()
		{
			if (rows == null)
			{
				return 0;
			}
			return rows.i();
		}

		public override bool Previous()
		{
			// Only index 0 stops a backward move; every other position is decremented.
			if (rowIndex == 0)
			{
				return false;
			}
			rowIndex--;
			return true;
		}

		public override bool Next()
		{
			if (rows == null)
			{
				return false;
			}
			// Advancing stops at rows.i() - 1, the same bound that Absolute checks against.
			if (rowIndex == rows.i() - 1)
			{
				return false;
			}
			rowIndex++;
			return true;
		}

		public override bool Absolute(int location)
		{
			if (location < 0)
			{
				return false;
			}
			// Moves the cursor to location when it names an existing row.
			if (rows == null || location >= rows.i())
			{
				return false;
			}
			rowIndex = location;
			return true;
		}

		public override void Close()
		{
			// Clears the cursor and the rows only while base.i is false, then calls the base
			// Close.
			if (!base.i)
			{
				rowIndex = -1;
				rows = null;
				base.Close();
			}
		}

		public override EvdeFen.Sql.ColumnInfo[] GetMetadata()
		{
			return jor;
		}

		public override object GetValue(int columnIndex)
		{
			// Passing -99 makes GetConvertedValue return the stored value without conversion.
			return GetConvertedValue(columnIndex, -99, -1);
		}

		public override object GetValue(int columnIndex, int dataType)
		{
			return GetConvertedValue(columnIndex, dataType, -1);
		}

		public override int GetColumnCount()
		{
			if (rows == null)
			{
				return 0;
			}
			return rows.W(rowIndex).H();
		}

		public override int GetRowsAffected()
		{
			return rowsAffected;
		}

		public override void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher nextPageWatcher)
		{
		}

		public override int GetRow()
		{
			return rowIndex;
		}

		public void SetRowsAffected(int count)
		{
			rowsAffected = count;
		}

		private object GetConvertedValue(int columnIndex, int dataType, int scale)
		{
			if (rows == null)
			{
				return null;
			}
			object obj = rows.W(rowIndex).i(columnIndex);
			if (obj == null)
			{
				return obj;
			}
			EvdeFen.Sql.ColumnInfo columnInfo = jor[columnIndex];
			if (dataType == -99 || dataType == jor[columnIndex].GetDataType())
			{
				return obj;
			}
			// For data types 7, 8 and 15, an unset scale of -1 is taken from the column metadata
			// before conversion.
			if (dataType == 7 || dataType == 8 || dataType == 15)
			{
				if (scale == -1)
				{
					scale = columnInfo.GetScale();
				}
			}
			try
			{
				return jos[columnIndex].Tx(Convert.ToString(obj), dataType, scale);
			}
			catch (Exception ex)
			{
				// On failure, base.S decides how much detail is kept. When it is set, the
				// offending value and the original exception text are left out of the message, and
				// the exception is not chained.
				string value = Convert.ToString(obj);
				TextBuilder message = new TextBuilder();
				if (base.S)
				{
					message.acM("Error obtaining value for column '" + columnInfo.GetColumnName() + "'. ");
				}
				else
				{
					message.acM("Error obtaining value '" + value + "' for column '" + columnInfo.GetColumnName() + "'. ");
				}
				message.acM("Failed to convert  to datatype: '" + ClrTypeNames.B(dataType) + "'. The original datatype of the column is: '" + ClrTypeNames.B(columnInfo.GetDataType()) + "'.");
				if (!base.S)
				{
					message.acM(" Original Exception: " + StringUtil.aMI(ex));
				}
				// When A(dataType) holds, the error is logged through L if present, and the value
				// reads as null instead of throwing.
				if (A(dataType))
				{
					if (L != null)
					{
						L.Log(0, LogCategory.K, message.ToString(), new object[0]);
					}
					return null;
				}
				if (base.S)
				{
					throw new EvaluationException("ValueResultSet", message.ToString());
				}
				throw new EvaluationException("ValueResultSet", message.ToString(), ex);
			}
		}
	}
}
