/*
 * Answers, option by option, whether a normalization step is switched on for a connection. The
 * constructor copies the given options into a hash set once, and each query method is a single
 * membership test against that set. No member changes the set afterwards, so the answers are fixed
 * for the object's life and cost the same however many options are enabled.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The set of normalization steps a connection wants run on its statements; each NormalizeX
	/// answers whether step X is in the set.
	/// </summary>
	internal sealed class NormalizationOption
	{
		/// <summary>
		/// The object's own copy of the caller's options; only the constructor writes it.
		/// </summary>
		private readonly HashSet<NormalizationOptions> enabled;

		public NormalizationOption(IEnumerable<NormalizationOptions> enabled)
		{
			// Because the options are copied, later changes to the caller's collection have no
			// effect here, and duplicate options collapse into one entry. An empty collection
			// makes every method return false; a null one makes the HashSet constructor throw
			// ArgumentNullException.
			this.enabled = new HashSet<NormalizationOptions>(enabled);
		}

		public bool NormalizeImplicitCommaJoin() { return this.enabled.Contains(NormalizationOptions.ImplicitCommaJoin); }
		public bool NormalizeImplicitNaturalJoin() { return this.enabled.Contains(NormalizationOptions.ImplicitNaturalJoin); }
		public bool NormalizeImplicitCrossJoin() { return this.enabled.Contains(NormalizationOptions.ImplicitCrossJoin); }
		public bool NormalizeImplicitInnerJoin() { return this.enabled.Contains(NormalizationOptions.ImplicitInnerJoin); }
		public bool NormalizeConcatFlatten() { return this.enabled.Contains(NormalizationOptions.ConcatFlatten); }
		public bool NormalizeOperationExpression() { return this.enabled.Contains(NormalizationOptions.OperationExpression); }
		public bool NormalizeAnonymousAlias() { return this.enabled.Contains(NormalizationOptions.AnonymousAlias); }
		public bool NormalizeExpandAsterisk() { return this.enabled.Contains(NormalizationOptions.ExpandAsterisk); }
		/// <summary>
		/// The method name and the option differ here: this answers for AppendNestedQueryTableName,
		/// so a search for either name must also look for the other.
		/// </summary>
		public bool NormalizeNestedQueryTableName() { return this.enabled.Contains(NormalizationOptions.AppendNestedQueryTableName); }
		public bool NormalizeRightJoin() { return this.enabled.Contains(NormalizationOptions.RightJoin); }
		public bool NormalizeNestedJoin() { return this.enabled.Contains(NormalizationOptions.NestedJoin); }
		public bool NormalizeEquiInnerJoin() { return this.enabled.Contains(NormalizationOptions.EquiInnerJoin); }
		public bool NormalizeRemoveDistinctIfColumnUnique() { return this.enabled.Contains(NormalizationOptions.RemoveDistinctIfColumnUnique); }
		public bool NormalizeStrExprOrderBy() { return this.enabled.Contains(NormalizationOptions.StrExprOrderBy); }
		public bool NormalizeCriteriaWithSubQuery() { return this.enabled.Contains(NormalizationOptions.CriteriaWithSubQuery); }
		/// <summary>
		/// These two methods spell Normalized with a d. They test separate options, so
		/// SemiAntiJoinEXISTS and SemiAntiJoinIN can be switched on independently.
		/// </summary>
		public bool NormalizedSemiAntiJoinEXISTS() { return this.enabled.Contains(NormalizationOptions.SemiAntiJoinEXISTS); }
		public bool NormalizedSemiAntiJoinIN() { return this.enabled.Contains(NormalizationOptions.SemiAntiJoinIN); }
		public bool NormalizeFormulaAlias() { return this.enabled.Contains(NormalizationOptions.FormulaAlias); }
		public bool NormalizeTableExprWithQuery() { return this.enabled.Contains(NormalizationOptions.TableExprWithQuery); }
		public bool NormalizeConstantColumn() { return this.enabled.Contains(NormalizationOptions.ConstantColumn); }
		public bool NormalizeDistinct() { return this.enabled.Contains(NormalizationOptions.Distinct); }
		/// <summary>
		/// ReplaceAliasInGroupBy and ReplaceByAliasInGroupBy, and their OrderBy twins below, are
		/// four distinct options, each tested only by its own method; confusing them turns on the
		/// wrong rewrite.
		/// </summary>
		public bool NormalizeReplaceAliasInGroupBy() { return this.enabled.Contains(NormalizationOptions.ReplaceAliasInGroupBy); }
		public bool NormalizeReplaceAliasInOrderBy() { return this.enabled.Contains(NormalizationOptions.ReplaceAliasInOrderBy); }
		public bool NormalizeReplaceByAliasInGroupBy() { return this.enabled.Contains(NormalizationOptions.ReplaceByAliasInGroupBy); }
		public bool NormalizeReplaceByAliasInOrderBy() { return this.enabled.Contains(NormalizationOptions.ReplaceByAliasInOrderBy); }
		/// <summary>
		/// Answers for the option spelled Count_Distinct, with an underscore.
		/// </summary>
		public bool NormalizeCountDistinct() { return this.enabled.Contains(NormalizationOptions.Count_Distinct); }
		public bool NormalizeCriteriaInJoin() { return this.enabled.Contains(NormalizationOptions.CriteriaInJoin); }
		public bool NormalizePredictTrue() { return this.enabled.Contains(NormalizationOptions.PredictTrue); }
		public bool NormalizeCriteriaWithNot() { return this.enabled.Contains(NormalizationOptions.CriteriaWithNot); }
		public bool NormalizeReplaceCaseWithNotIn() { return this.enabled.Contains(NormalizationOptions.ReplaceCaseWithNotIn); }
		public bool NormalizeCriteria() { return this.enabled.Contains(NormalizationOptions.Criteria); }
		public bool NormalizeCombineCriteria() { return this.enabled.Contains(NormalizationOptions.CombineCriteria); }
		public bool NormalizeMinimizeCriteria() { return this.enabled.Contains(NormalizationOptions.MinimizeCriteria); }
		public bool NormalizeWrapSubExpr() { return this.enabled.Contains(NormalizationOptions.WrapSubExpr); }
		/// <summary>
		/// FixUniqueAlias and UniqueAlias are separate options, each tested on its own.
		/// </summary>
		public bool NormalizeFixUniqueAlias() { return this.enabled.Contains(NormalizationOptions.FixUniqueAlias); }
		public bool NormalizeUniqueAlias() { return this.enabled.Contains(NormalizationOptions.UniqueAlias); }
		/// <summary>
		/// FunctionSubstitute and CoreFunctionSubstitute are separate options; enabling one does
		/// not enable the other.
		/// </summary>
		public bool NormalizedFunctionSubstitute() { return this.enabled.Contains(NormalizationOptions.FunctionSubstitute); }
		public bool NormalizedCoreFunctionSubstitute() { return this.enabled.Contains(NormalizationOptions.CoreFunctionSubstitute); }
		public bool NormalizeDummyTable() { return this.enabled.Contains(NormalizationOptions.DummyTable); }
		public bool NormalizeResolveObjectNames() { return this.enabled.Contains(NormalizationOptions.ResolveObjectNames); }
		/// <summary>
		/// The name and the option differ here: this answers for AnnotateTableName.
		/// </summary>
		public bool NormalizeResolveSingleTableNames() { return this.enabled.Contains(NormalizationOptions.AnnotateTableName); }
		public bool NormalizeEmptyGroupBy() { return this.enabled.Contains(NormalizationOptions.EmptyGroupBy); }
		public bool NormalizeFullOuterJoin() { return this.enabled.Contains(NormalizationOptions.FullOuterJoin); }
		public bool NormalizeResolveTableAlias() { return this.enabled.Contains(NormalizationOptions.ResolveTableAlias); }
		public bool NormalizeReplaceAliasInProjection() { return this.enabled.Contains(NormalizationOptions.ReplaceAliasInProjection); }
		public bool NormalizeReplaceOrLogicalOperatorWithInClause() { return this.enabled.Contains(NormalizationOptions.ReplaceOrLogicalOperatorWithInClause); }
	}
}
