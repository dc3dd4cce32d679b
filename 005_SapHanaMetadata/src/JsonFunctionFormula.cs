/*
 * Evaluates JSON_ functions over a column holding JSON text. The JSON is parsed into a cache
 * session stored in the context's row state, keyed by the column's lower-cased name. Later calls
 * that find that state reuse the parsed session. The function receives the session in place of its
 * first argument, and non-column sources take the generic path.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

	using EvdeFen.Sql;

	internal sealed class JsonFunctionFormula : FunctionFormula
	{
		public JsonFunctionFormula(SqlFormulaColumn column, String functionName, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, functionName, formulas)
		{
		}
		public override Object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			if (OperandCount() <= 0)
			{
				return null;
			}

			EvdeFen.Sql.IFormula f = GetOperand(0);
			if (f is ColumnFormula)
			{
				String sourceName = ((ColumnFormula)f).GetColumnKey();
				JsonFunctionFormula.JsonRowState holder = (JsonFunctionFormula.JsonRowState)context.GetRowState(sourceName);
				IFunction func;
				if (holder == null)
				{
					String jsonstring = (String)f.Evaluate(context, rset);
					// Null or empty JSON returns null without storing state, so the next call
					// reads the column again.
					if (StringUtil.IsNullOrEmpty(jsonstring))
					{
						return null;
					}

					holder = new JsonFunctionFormula.JsonRowState();
					holder.Load(jsonstring);
					context.SetRowState(sourceName, holder);
				}

				func = GetFunction(context);
				// Slot 0 gets the parsed session instead of the JSON string, and the remaining
				// operands are evaluated normally. Unlike the base path, no result type is set on
				// the function context.
				this.arguments[0] = holder.session;
				for (int i = 1; i < this.arguments.Length; i++)
				{
					this.arguments[i] = GetOperand(i).Evaluate(context, rset);
				}
				return func.Evaluate(CreateFunctionContext(context), this.arguments);
			}
			return base.Evaluate(context, rset);
		}

		/// <summary>
		/// Row state that owns a parsed session; Close disposes it.
		/// </summary>
		internal sealed class JsonRowState : FunctionState
		{
			public readonly CacheSession session;
			public JsonRowState()
			{
				this.session = new CacheSession(null);
				this.session.SetEnabled(true);
				this.session.Config("CacheContent=False");
				this.session.Config("FireEventsOnBrackets=True");
				this.session.Config("StringProcessingOptions=1");
			}
			public void Load(String json)
			{
				this.session.Parse(json);
			}
			public void Close()
			{
				this.session.Dispose();
			}
		}
	}
}
