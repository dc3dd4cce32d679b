/*
 * Reads a plain column's value from the current row and reports its type from the evaluation
 * context's metadata. The column's position in the result set is found on first evaluation by
 * matching aliases, then reused for later rows. The type and the lower-cased name key are likewise
 * computed once.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using System;

	using EvdeFen.Sql;

	
	/// <summary>
	/// Evaluates a column.
	/// </summary>
	internal class ColumnFormula : FormulaBase
	{
		protected internal readonly SqlColumn column;
		/// <summary>
		/// Cached ordinal in the result set; -1 means not yet resolved.
		/// </summary>
		private int columnIndex;
		protected internal ResultDataType resultType;
		/// <summary>
		/// Lower-cased column name, used by JsonFunctionFormula as its row-state key.
		/// </summary>
		private string columnKey;

		public ColumnFormula(SqlColumn column)
		{
			this.column = column;
			columnIndex = -1;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			return rset.GetValue(Find(rset.GetMetadata()));
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (resultType == null)
			{
				ColumnInfo info = context.GetMetadata(this.column);
				if (info == null)
				{
					throw MessageFormatter.CreateException("", "The column '{0}' was not found.", new object[] {this.column.HasAlias() ? this.column.GetAlias() : this.column.GetColumnName()});
				}
				resultType = new ResultDataType(info.GetDataType(), info.GetColumnSize(), info.GetPrecision(), info.GetScale());
			}
			return resultType;
		}

		public String GetColumnKey()
		{
			if (columnKey == null)
			{
				columnKey = this.column.GetColumnName().ToLower();
			}
			return columnKey;
		}

		private int Find(EvdeFen.Sql.ColumnInfo[] list)
		{
			if (columnIndex == -1)
			{
				if (list != null)
				{
					SqlTable t = this.column.GetTable();
					string a = this.column.GetAlias();
					for (int i = 0; i < list.Length; i++)
					{
						ColumnInfo info = list[i];
						// A candidate is skipped only when both table aliases are known and
						// differ. If either alias is missing, the column-alias test alone decides.
						if (t != null)
						{
							string a2 = t.GetAlias();
							if (a2 != null && info.GetTableAlias() != null && !StringUtil.EqualsIgnoreCase(a2, info.GetTableAlias()))
							{
								continue;
							}
						}

						// The column alias is compared case-insensitively, and the first match
						// wins.
						if (StringUtil.EqualsIgnoreCase(a, info.GetColumnAlias()))
						{
							columnIndex = i;
							break;
						}
					}
				}

				// While no match is found the index stays -1, so each call searches again and
				// throws.
				if (columnIndex == -1)
				{
					throw MessageFormatter.CreateException("Formula", "Unable to find the '{0}' column in the ResultSet.", new object[] {this.column.HasAlias() ? this.column.GetAlias() : this.column.GetColumnName()});
				}
			}
			return columnIndex;
		}
	}
}
