/*
 * Runs over every statement of the tree: nested queries first, then the statement itself. For each
 * one, ConditionRewriter hands every CONCAT call it meets to MatchesSourceTable and RemapColumn.
 * RemapColumn rewrites each argument first and then splices nested CONCAT calls and || operations
 * into a single argument list.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Flattens nested concatenations into one CONCAT call: CONCAT(a, CONCAT(b, c)) and
	/// CONCAT(a, b || c) become CONCAT(a, b, c); in every query of the statement.
	/// </summary>
	sealed class ConcatFlattenStep : NormalizationStepBase, ExpressionRewriter
	{
		public ConcatFlattenStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ConcatFlatten, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s => ConditionRewriter.RewriteStatement(s, this));
			}
			catch (Exception e)
			{
				// The exception is recorded instead of propagating. Parts and statements already
				// rewritten keep their new form.
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement);
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			return IsConcatCall(expression) && ((SqlFormulaColumn)expression).GetParameters() != null;
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlFormulaColumn call = (SqlFormulaColumn)expression;
			SqlCollection<SqlExpression> flat = new SqlCollection<SqlExpression>();
			foreach (SqlExpression p in call.GetParameters())
			{
				// Each argument goes through K first, so an inner CONCAT is already flat before
				// AddFlat splices it in.
				this.AddFlat(ConditionRewriter.K(p, expression, this), flat);
			}
			// The original call is returned when nothing changed, so K keeps the tree's identity
			// and nothing is stored. For example, CONCAT(a, b || c) flattens to 3 items against 2
			// parameters, so a new call is built.
			bool changed = flat.Size() != call.GetParameters().Size();
			for (int i = 0; !changed && i < flat.Size(); i++)
			{
				changed = !ReferenceEquals(flat.Get(i), call.GetParameters().Get(i));
			}
			return changed ? new SqlFormulaColumn(call.GetColumnName(), call.GetAlias(), flat, call.HasAlias(), call.GetOverClause()) : expression;
		}

		private void AddFlat(SqlExpression e, SqlCollection<SqlExpression> flat)
		{
			SqlOperationExpression o = e as SqlOperationExpression;
			if (o != null && o.GetOperator() == SqlOperationType.CONCAT)
			{
				this.AddFlat(o.GetLeft(), flat);
				this.AddFlat(o.GetRight(), flat);
			}
			else if (IsConcatCall(e) && ((SqlFormulaColumn)e).GetParameters() != null && !((SqlFormulaColumn)e).HasAlias())
			{
				foreach (SqlExpression p in ((SqlFormulaColumn)e).GetParameters())
				{
					this.AddFlat(p, flat);
				}
			}
			else
			{
				flat.Add(e);
			}
		}

		private static bool IsConcatCall(SqlExpression e)
		{
			// The exact type check leaves out subclasses of SqlFormulaColumn.
			return e != null && e.GetType() == typeof(SqlFormulaColumn) && StringUtil.SD(((SqlFormulaColumn)e).GetColumnName(), "CONCAT");
		}
	}
}
