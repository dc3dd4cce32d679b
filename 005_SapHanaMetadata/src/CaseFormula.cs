using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// CASE [operand] WHEN ... THEN ... [ELSE ...] END. With an operand each WHEN value is compared
	/// with it; without one each WHEN is a condition. The first match wins; no match gives the ELSE
	/// value or null. The result type is the widest THEN/ELSE type.
	/// </summary>
	internal sealed class CaseFormula : FormulaBase
	{
		private readonly SqlFormulaColumn column;
		private readonly IFormula operand;
		private readonly ItemList3<WhenFormula> whenClauses;
		private readonly IFormula elseValue;
		private ResultDataType resultType;

		public CaseFormula(SqlFormulaColumn column, IFormula operand, ItemList3<WhenFormula> whenClauses, IFormula elseValue)
		{
			this.column = column;
			this.operand = operand;
			this.whenClauses = whenClauses;
			this.elseValue = elseValue;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object subject = this.operand == null ? null : this.operand.Evaluate(context, rset);
			using (CollectionEnumerator<WhenFormula> clauses = this.whenClauses.Iterator())
			{
				while (clauses.MoveNext())
				{
					WhenFormula clause = clauses.Current;
					object test = clause.GetWhen().Evaluate(context, rset);
					bool match = this.operand == null
						? test is bool && (bool)test
						: subject != null && test != null && ComparisonFormula.Compare(subject, test) == 0;
					if (match) return clause.GetThen().Evaluate(context, rset);
				}
			}
			return this.elseValue == null ? null : this.elseValue.Evaluate(context, rset);
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				using (CollectionEnumerator<WhenFormula> clauses = this.whenClauses.Iterator())
				{
					while (clauses.MoveNext()) this.Widen(clauses.Current.GetResultDataType(context));
				}
				if (this.elseValue != null) this.Widen(this.elseValue.GetResultDataType(context));
				if (this.resultType == null)
					throw MessageFormatter.CreateException("Formula", "Invalid CASE expression '{0}'.", new object[] { this.column.GetColumnName() });
			}
			return this.resultType;
		}

		private void Widen(ResultDataType type)
		{
			if (this.resultType == null || TypeCompatibility.ShouldPromote(this.resultType.DataType, type.DataType)) this.resultType = type;
		}
	}
}
