/*
 * Built once per result and handed to every formula: formulas read converters, column metadata and
 * functions from it, while functions use GetRowState and SetRowState to pass state between calls
 * under a shared key.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// What formulas read while evaluating one result: the connection, the converters, the
	/// result-set columns (found by alias, then by name, ignoring case), the functions by name and
	/// the per-row state that functions share.
	/// </summary>
	internal class FormulaEvaluationContext
	{
		private readonly IDataConnection connection;
		private readonly IValueConverter converter;
		private readonly IValueConverter clientConverter;
		private readonly ColumnInfo[] metadata;
		private readonly IDictionary<string, IFunction> functions;
		private readonly bool acceptSourceDateTimeString;
		/// <summary>
		/// Keys compare without case, so "Sum" and "SUM" share one state entry.
		/// </summary>
		private readonly Dictionary<string, FunctionState> rowState = new Dictionary<string, FunctionState>(StringComparer.OrdinalIgnoreCase);

		public FormulaEvaluationContext(IDataConnection connection, IValueConverter converter, IValueConverter clientConverter, ColumnInfo[] metadata, IDictionary<string, IFunction> functions, bool acceptSourceDateTimeString)
		{
			this.connection = connection;
			// A null converter falls back to a DefaultNumberConverter and a null client converter
			// falls back to that resolved converter, so neither getter returns null.
			this.converter = converter ?? new DefaultNumberConverter();
			this.clientConverter = clientConverter ?? this.converter;
			this.metadata = metadata;
			this.functions = functions;
			this.acceptSourceDateTimeString = acceptSourceDateTimeString;
		}

		public IDataConnection GetConnection()
		{
			return this.connection;
		}

		public IValueConverter GetConverter()
		{
			return this.converter;
		}

		public IValueConverter GetClientConverter()
		{
			return this.clientConverter;
		}

		public bool GetAcceptSourceDateTimeString()
		{
			return this.acceptSourceDateTimeString;
		}

		public ColumnInfo GetMetadata(SqlColumn column)
		{
			// With no metadata, or no column, nothing is found.
			if (this.metadata == null || column == null) return null;
			// The alias pass runs only for an aliased column; when no alias matches it still falls
			// through to the name pass, and in each pass the first match wins.
			if (column.HasAlias())
			{
				foreach (ColumnInfo info in this.metadata)
					if (string.Equals(info.GetColumnAlias(), column.GetAlias(), StringComparison.OrdinalIgnoreCase)) return info;
			}
			foreach (ColumnInfo info in this.metadata)
				if (string.Equals(info.GetColumnName(), column.GetColumnName(), StringComparison.OrdinalIgnoreCase)) return info;
			return null;
		}

		public IFunction GetFunction(SqlFormulaColumn column)
		{
			IFunction function;
			// Found by the formula's column name; any case rules are those of the dictionary
			// passed in.
			if (this.functions != null && this.functions.TryGetValue(column.GetColumnName(), out function)) return function;
			return null;
		}

		public FunctionState GetRowState(string key)
		{
			FunctionState state;
			// An unknown key yields null rather than throwing.
			return this.rowState.TryGetValue(key, out state) ? state : null;
		}

		public void SetRowState(string key, FunctionState state)
		{
			// Replaces any state already stored under the key.
			this.rowState[key] = state;
		}
	}
}
