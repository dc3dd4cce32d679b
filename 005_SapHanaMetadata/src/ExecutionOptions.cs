using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The evaluation context of a result the driver builds locally: the connection and the
	/// result's columns, driver options overridden for this evaluation (i), and the number of the
	/// row being evaluated (GetRowNumber, 0 before the first row).
	/// </summary>
	internal class ExecutionOptions : FormulaEvaluationContext
	{
		private readonly Dictionary<DbOptions, string> overrides = new Dictionary<DbOptions, string>();
		private long rowNumber;

		/// <summary>source is the result the rows come from, or null.</summary>
		public ExecutionOptions(ConnectionWrapper connection, IResultSet source, ColumnInfo[] metadata)
			: base(connection as IDataConnection, null, null, metadata, null, false)
		{
		}

		public void i(DbOptions option, string value)
		{
			overrides[option] = value;
		}

		public long GetRowNumber()
		{
			return rowNumber;
		}

		internal void NextRow()
		{
			rowNumber++;
		}
	}
}
