/*
 * Works out the result type of a CAST call from its operands. Operand 1 is the target type name,
 * and operands 2 and 3 are an optional size and scale. The name is matched case-insensitively to a
 * numeric type code, and the sizes are routed to length, precision or scale depending on the type
 * family. The connection's type mapper, or the CLR type tables for other connections, then fills
 * in the final dimensions. The type is computed once and cached, and binary or unrecognised names
 * raise errors.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

	using EvdeFen.Sql;

	internal sealed class CastFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public CastFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "CAST", formulas) {}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				// Operands 2 and 3 are evaluated without a row. With three operands only p is set:
				// CAST(x, 'decimal', 10) gives p=10 and s=null.
				int argsc = OperandCount();
				Object p = null;
				Object s = null;
				if (argsc >= 4)
				{
					p = GetOperand(2).Evaluate(context, null);
					s = GetOperand(3).Evaluate(context, null);
				} else if (argsc >= 3)
				{
					p = GetOperand(2).Evaluate(context, null);
				}

				if (argsc >= 2)
				{
					String typename = (String)GetOperand(1).Evaluate(context, null);
					int datatype;
					Object clen = null, prec = null, s0 = null;

					if (StringUtil.MatchesIgnoreCase(typename, "varchar") || StringUtil.MatchesIgnoreCase(typename, "string") || StringUtil.MatchesIgnoreCase(typename, "nvarchar") || StringUtil.MatchesIgnoreCase(typename, "nchar") || StringUtil.MatchesIgnoreCase(typename, "char"))
					{
						// For character and guid names the single size is a column length, not a
						// precision.
						datatype = 16;
						clen = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "tinyint"))
					{
						datatype = 2;
						prec = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "short") || StringUtil.MatchesIgnoreCase(typename, "smallint") || StringUtil.MatchesIgnoreCase(typename, "int16"))
					{
						datatype = 10;
						prec = p;
					} else if (StringUtil.MatchesIgnoreCase("int", typename) || StringUtil.MatchesIgnoreCase("integer", typename) || StringUtil.MatchesIgnoreCase("int32", typename))
					{
						datatype = 11;
						prec = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "long") || StringUtil.MatchesIgnoreCase(typename, "bigint") || StringUtil.MatchesIgnoreCase(typename, "int64"))
					{
						datatype = 12;
						prec = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "real"))
					{
						datatype = 15;
						prec = p;
						s0 = s;
					} else if (StringUtil.MatchesIgnoreCase(typename, "double") || StringUtil.MatchesIgnoreCase(typename, "float"))
					{
						datatype = 8;
						prec = p;
						s0 = s;
					} else if (StringUtil.MatchesIgnoreCase(typename, "decimal") || StringUtil.MatchesIgnoreCase(typename, "numeric") || StringUtil.MatchesIgnoreCase(typename, "number"))
					{
						datatype = 7;
						prec = p;
						s0 = s;

						// A decimal with a precision but no scale gets scale 0, so a size of 10
						// alone yields precision 10, scale 0.
						if (prec != null && s0 == null)
						{
							s0 = 0;
						}
					} else if (StringUtil.MatchesIgnoreCase(typename, "bool") || StringUtil.MatchesIgnoreCase(typename, "boolean") || StringUtil.MatchesIgnoreCase(typename, "bit"))
					{
						datatype = 3;
					} else if (StringUtil.StartsWith(StringUtil.Trim(typename), "datetime", true) || StringUtil.MatchesIgnoreCase(typename, "timestamp"))
					{
						datatype = 6;
						s0 = p;
					} else if (StringUtil.StartsWith(StringUtil.Trim(typename), "date", true))
					{
						datatype = 5;
						s0 = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "time"))
					{
						datatype = 17;
						s0 = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "guid") || StringUtil.MatchesIgnoreCase(typename, "uuid"))
					{
						datatype = 9;
						clen = p;
					} else if (StringUtil.MatchesIgnoreCase(typename, "binary") || StringUtil.MatchesIgnoreCase(typename, "varbinary") || StringUtil.MatchesIgnoreCase(typename, "longvarbinary"))
					{
						throw MessageFormatter.CreateException("sql:function", "{0} is not supported as a target type for CAST.", new Object[] { typename });
					} else
					{
						throw MessageFormatter.CreateException("sql:function", "Unknown datatype: {0}.", new Object[] { typename });
					}
					IDataConnection c = context.GetConnection();

					// A DataConnection's mapper gets the raw size objects, but only its dimensions
					// are kept; the type code stays the one chosen here. Other connections get the
					// sizes as strings.
					if (c is DataConnection)
					{
						ResultDataType rd = ((DataConnection)c).GetTypeMapper().CreateResultDataType(datatype, clen, prec, s0);
						resultType = new ResultDataType(datatype, rd.ColumnSize, rd.Precision, rd.Scale);
					} else
					{
						int[] d = ClrTypeNames.GetPropertyDimensions(c, datatype, clen == null ? null : String.Concat(clen), prec == null ? null : String.Concat(prec), s0 == null ? null : String.Concat(s0), false);
						resultType = new ResultDataType(datatype, d[0], d[1], d[2]);
					}
				}

				// The type is still null here only when fewer than two operands were given.
				if (resultType == null)
				{
					throw MessageFormatter.CreateException("Formula", "Invalid CASE expression.", new object[0]);
				}
			}
			return resultType;
		}
	}
}
