using System;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces function calls by the forms the registered rewriters give (FunctionRegistry's
	/// tables): a call whose name a TimestampRewriter stands for goes through its Rewrite, a
	/// TRUNCATE call through a TruncateRewriter. Arguments are rewritten first, so nested calls are
	/// replaced too; in the select list, WHERE, HAVING, GROUP BY and ORDER BY of every query.
	/// </summary>
	sealed class FunctionSubstitutionNormalizer : NormalizationStepBase, ExpressionRewriter
	{
		private readonly IEnumerable rewriters;

		public FunctionSubstitutionNormalizer(NormalizationOptions option, IDataMetadata metadata, IList<Exception> errors, IEnumerable rewriters) : base(option, metadata, errors)
		{
			this.rewriters = rewriters;
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s => ConditionRewriter.RewriteStatement(s, this));
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return this.rewriters != null && (NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement));
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			return expression != null && expression.GetType() == typeof(SqlFormulaColumn);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlFormulaColumn call = (SqlFormulaColumn)expression;
			SqlCollection<SqlExpression> parameters = ConditionRewriter.KAll(call.GetParameters(), expression, this);
			if (!ReferenceEquals(parameters, call.GetParameters()))
			{
				call = new SqlFormulaColumn(call.GetColumnName(), call.GetAlias(), parameters, call.HasAlias(), call.GetOverClause());
			}
			foreach (object rewriter in this.rewriters)
			{
				TimestampRewriter named = rewriter as TimestampRewriter;
				if (named != null && StringUtil.SD(named.GetFunctionName(), call.GetColumnName()))
				{
					return named.Rewrite(call);
				}
				TruncateRewriter truncate = rewriter as TruncateRewriter;
				if (truncate != null && truncate.IsTruncateColumn(call))
				{
					return truncate.RewriteTruncate(call);
				}
			}
			return call;
		}
	}
}
