/*
 * Models filter criteria on columns and reduces them. ColumnNode wraps an operand, which is either
 * a table column identified by alias and name or an expression operand that carries a value; it
 * adds a comparer, a lazily set data type and case-insensitive equality. Criterion pairs a node
 * with a comparison and a binding. When two criteria are combined, Resolve casts both values to
 * the key's type and applies a rule chosen from a table indexed by the two comparison ranks,
 * getting back one, two or no criteria, where none means the AND cannot hold. CriteriaGroup is an
 * AND list that Simplify folds pairwise, CriteriaDisjunction is an OR of groups on one anchor
 * column, and ColumnEquivalences keeps sets of equal columns.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
    class ColumnNode : NodeHolder<ConditionOperand> {
        private bool offsetApplied;
        private IColumnNodeComparer comparer;
        /// <summary>
        /// -1 means not yet computed; expression nodes never compute it and keep -1.
        /// </summary>
        private int hashCode = -1;
        /// <summary>
        /// int.MinValue means the type is unknown; ResolveDataType or SetDataType sets it at most
        /// once.
        /// </summary>
        private int dataType = int.MinValue;
        public ColumnNode(ConditionOperand column, IColumnNodeComparer columnComparer) : base(column) {
            this.comparer = columnComparer;
        }

        /// <summary>
        /// The lookup runs only while the type is unknown; a missing ColumnInfo leaves it unknown,
        /// so a later call tries again.
        /// </summary>
        public void ResolveDataType(ColumnMetaLookup lookup) {
            if (dataType != int.MinValue)
                return;
            ConditionOperand o = i();
            ColumnInfo c = lookup.FindColumnInfo(o);
            if (c != null) {
                dataType = c.GetDataType();
            }
        }

        public int GetDataType() {
            return dataType;
        }
        /// <summary>
        /// Only the first known type is kept. If it differs from the operand's type code, the
        /// operand's value is cast and written back, so later value comparisons see values of one
        /// type.
        /// </summary>
        public void SetDataType(int v, IExecutionContext p) {
            if (dataType != int.MinValue || v == int.MinValue)
                return;
            dataType = v;
            ConditionOperand o = i();
            if (v == o.GetTypeCode())
                return;
            IValue T = ValueBase.CastTo(o, v, p);
            ((IValue)o).WriteBack(T.GetValue());
        }

        /// <summary>
        /// Applies at most once: the operand from So() has its Sk() value lowered by v and is
        /// stored back with O; for example Sk() 10 and v 3 give 7.
        /// </summary>
        public void ApplyOffset(int v) {
            if (offsetApplied)
                return;
            offsetApplied = true;
            ConditionOperand o = i().So();
            o.Sb(o.Sk() - v);
            O(o);
        }

        public string GetAliasName() {
            return this.i().Sp().GetAlias();
        }

        public bool IsExpressionColumn() {
            return this.i().ag();
        }

        public int CompareWith(ColumnNode x) {
            return comparer.Compare(this, x);
        }

        public sealed class ColumnComparer : IColumnNodeComparer, System.Collections.Generic.IComparer<ColumnNode> {
            private IExecutionContext context;
            public ColumnComparer(IExecutionContext m) {
                context = m;
            }

            public int Compare(ColumnNode m, ColumnNode n) {
                // Two expression operands compare by value. Any other pair compares by column name
                // and then by alias with StringHelper.L, so a mixed pair falls into the name
                // comparison.
                if (m == n)
                    return 0;
                ConditionOperand o = m.i();
                ConditionOperand v = n.i();
                if (o.ag() && v.ag()) {
                    return o.CompareValue(v, context);
                }
                int sortOrder = StringHelper.L(o.Sw(), v.Sw());
                if (sortOrder != 0)
                    return sortOrder;
                return StringHelper.L(o.Sp().GetAlias(), v.Sp().GetAlias());
            }
        }
        public override int GetHashCode() {
            // Cached hash of the lowercased alias plus column name. Expression nodes return -1, so
            // they all share one hash, which fits Equals treating any two of them as equal.
            if (hashCode == -1 && !IsExpressionColumn()) {
                hashCode = (i().Sp().GetAlias() + i().Sw()).ToLower().GetHashCode();
            }
            return hashCode;
        }
        public override bool Equals(object x) {
            // Two column nodes are equal when their alias and column name match, ignoring case;
            // any two expression nodes count as equal.
            if (this == x)
                return true;
            ColumnNode n = x as ColumnNode;
            // Differing hashes end the test early; names are compared only after the hashes match.
            if (n == null || GetHashCode() != n.GetHashCode())
                return false;
            if (IsExpressionColumn() && n.IsExpressionColumn())
                return true;
            return string.Equals(i().Sp().GetAlias(), n.i().Sp().GetAlias(), StringComparison.CurrentCultureIgnoreCase)
                && string.Equals(i().Sw(), n.i().Sw(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
    class Criterion : NodeHolder<ColumnNode> {
        /// <summary>
        /// One of the kinds ranked by GetRank; it selects the row or column of RuleTable.
        /// </summary>
        private ComparisonType comparison;
        private CriterionBinding binding;

        public Criterion(ColumnNode c, ComparisonType t, CriterionBinding k) : base(c) {
            comparison = t;
            binding = k;
        }

        public ComparisonType GetComparison() {
            return comparison;
        }
        /// <summary>
        /// Works on the enum's underlying values: a criterion applies when its own binding is at
        /// least k, so a binding above the requested one still passes.
        /// </summary>
        public bool IsSatisfiedBy(CriterionBinding k) {
            return binding.CompareTo(k) >= 0;
        }

        public ColumnNode GetColumn() {
            return i();
        }

        public Criterion[] Intersect(Criterion c, int v, IExecutionContext p) {
            return CriterionRule.Resolve(this, c, v, p);
        }
        /// <summary>
        /// Only expression operands become SQL. A cached Sx() expression is reused; otherwise a
        /// NULL literal or a literal typed by the operand's type code is built. A table-column
        /// operand returns null.
        /// </summary>
        public SqlExpression ToSqlExpression() {
            ConditionOperand o = GetColumn().i();
            if (!o.ag())
                return null;
            SqlExpression e = o.Sx();
            if (e != null)
                return e;
            if (o.IsNull()) {
                e = new SqlValueExpression(SqlValue.GetNullValueInstance());
            } else {
                e = new SqlValueExpression(new SqlValue(o.GetTypeCode(), o.GetValue(), null));
            }
            return e;
        }

        /// <summary>
        /// The rank is the index into RuleTable; any comparison not listed ranks 7, whose row and
        /// column keep both criteria.
        /// </summary>
        public int GetRank() {
            switch (comparison) {
                case ComparisonType.SMALLER:
                    return 0;
                case ComparisonType.SMALLER_EQUAL:
                    return 1;
                case ComparisonType.EQUAL:
                    return 2;
                case ComparisonType.BIGGER_EQUAL:
                    return 3;
                case ComparisonType.BIGGER:
                    return 4;
                case ComparisonType.IS:
                    return 5;
                case ComparisonType.IS_NOT:
                    return 6;
                default:
                    return 7;
            }
        }

        /// <summary>
        /// The row is the first criterion's rank and the column the second's. Example: first "= 5",
        /// second "&lt; 7" selects KeepIfLess, which keeps "= 5" because 5 &lt; 7, while "= 9" with
        /// "&lt; 7" leaves nothing. In the IS row every column except ? drops both criteria; in the
        /// IS NOT row the ranges, = and IS NOT keep the second criterion.
        /// </summary>
        private static CriterionRule[][] RuleTable = new CriterionRule[][] {
        //         <                <=              =               >=              >              IS              IS NOT              ?
			new CriterionRule[] { PickSmallerSealedRule.SharedPickSmallerSealed, ReversedPickFirstIfLessRule.SharedReversedPickFirstIfLess, ReversedKeepIfLessRule.SharedReversedKeepIfLess, ReversedKeepLessOrBothRule.SharedReversedKeepLessOrBoth, ReversedDropOrKeepBothRule.SharedReversedDropOrKeepBoth, DropAllRule.SharedDropAll, KeepFirstRule.SharedKeepFirst, KeepBothRule.SharedKeepBoth },  // <
			new CriterionRule[] { PickFirstIfLessRule.SharedPickFirstIfLess, PickSmallerRule.SharedPickSmaller, ReversedKeepIfNotGreaterRule.SharedReversedKeepIfNotGreater, ReversedMergeEqualRule.SharedReversedMergeEqual, KeepGreaterOrBothRule.SharedKeepGreaterOrBoth, DropAllRule.SharedDropAll, KeepFirstRule.SharedKeepFirst, KeepBothRule.SharedKeepBoth },  // <=
			new CriterionRule[] { KeepIfLessRule.SharedKeepIfLess, KeepIfNotGreaterRule.SharedKeepIfNotGreater, KeepIfEqualRule.SharedKeepIfEqual, KeepIfNotLessRule.SharedKeepIfNotLess, KeepIfGreaterRule.SharedKeepIfGreater, DropAllRule.SharedDropAll, KeepFirstRule.SharedKeepFirst, KeepBothRule.SharedKeepBoth },  // =
			new CriterionRule[] { KeepLessOrBothRule.SharedKeepLessOrBoth, MergeEqualRule.SharedMergeEqual, ReversedKeepIfNotLessRule.SharedReversedKeepIfNotLess, PickLargerRule.SharedPickLarger, PickOtherRule.SharedPickOther, DropAllRule.SharedDropAll, KeepFirstRule.SharedKeepFirst, KeepBothRule.SharedKeepBoth },  // >=
			new CriterionRule[] { DropOrKeepBothRule.SharedDropOrKeepBoth, ReversedKeepGreaterOrBothRule.SharedReversedKeepGreaterOrBoth, ReversedKeepIfGreaterRule.SharedReversedKeepIfGreater, ReversedPickOtherRule.SharedReversedPickOther, PickLargerSealedRule.SharedPickLargerSealed, DropAllRule.SharedDropAll, KeepFirstRule.SharedKeepFirst, KeepBothRule.SharedKeepBoth },  // >
			new CriterionRule[] { DropAllDerivedRule.SharedDropAllDerived, DropAllDerivedRule.SharedDropAllDerived, DropAllDerivedRule.SharedDropAllDerived, DropAllDerivedRule.SharedDropAllDerived, DropAllDerivedRule.SharedDropAllDerived, DropAllRule.SharedDropAll, DropAllDerivedRule.SharedDropAllDerived, KeepBothRule.SharedKeepBoth },  // IS
			new CriterionRule[] { KeepSecondRule.SharedKeepSecond, KeepSecondRule.SharedKeepSecond, KeepSecondRule.SharedKeepSecond, KeepSecondRule.SharedKeepSecond, KeepSecondRule.SharedKeepSecond, DropAllRule.SharedDropAll, KeepSecondRule.SharedKeepSecond, KeepBothRule.SharedKeepBoth },  // IS NOT
			new CriterionRule[] { KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth, KeepBothRule.SharedKeepBoth },  // ?
		};

        /// <summary>
        /// Orders by value first and then by rank, so two criteria with the same value and the same
        /// comparison compare equal; RemoveDuplicates relies on this.
        /// </summary>
        public sealed class CriterionComparer : ICriterionComparer, System.Collections.Generic.IComparer<Criterion> {
            private IExecutionContext context;
            public CriterionComparer(IExecutionContext c) {
                context = c;
            }

			public IExecutionContext GetContext(){ return context; }

            public int Compare(Criterion rhs, Criterion lhs) {
                if (rhs == lhs)
                    return 0;
                ConditionOperand key = rhs.GetColumn().i();
                ConditionOperand lh = lhs.GetColumn().i();
                if (key.CompareValue(lh, context) != 0)
                    return key.CompareValue(lh, context);
                return rhs.GetRank() - lhs.GetRank();
            }
        }

        protected abstract class CriterionRule {
            public static Criterion[] Resolve(Criterion i, Criterion j, int c, IExecutionContext p) {
                // With the key type unknown, both criteria are kept untouched. Otherwise both
                // values are cast to the key type first, so the rules compare like with like.
                if (c == int.MinValue)
                    return new Criterion[] { i, j };

                i.GetColumn().SetDataType(c, p);
                j.GetColumn().SetDataType(c, p);

                return RuleTable[i.GetRank()][j.GetRank()].Apply(i, j);
            }

            protected abstract Criterion[] Apply(Criterion i, Criterion j);
        }

        /// <summary>
        /// Keeps both criteria; also the base class of most rules and the entry for every pair that
        /// involves rank 7.
        /// </summary>
        protected class KeepBothRule : CriterionRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return new Criterion[] { i, j };
            }

            public static CriterionRule SharedKeepBoth = new KeepBothRule();
        }

        protected sealed class KeepIfEqualRule : CriterionRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                // Used for two "=" criteria: equal values keep one of them, differing values
                // contradict and give an empty result.
                if (i.GetColumn().CompareWith(j.GetColumn()) != 0)
                    return new Criterion[0];
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepIfEqual = new KeepIfEqualRule();
        }
        /// <summary>
        /// Used for "&gt;=" with "&gt;=": the larger bound is the tighter one, so "&gt;= 3" and
        /// "&gt;= 5" give "&gt;= 5"; a tie keeps the first.
        /// </summary>
        protected class PickLargerRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                int v = i.GetColumn().CompareWith(j.GetColumn());
                return new Criterion[] { v >= 0 ? i : j };
            }

            public static CriterionRule SharedPickLarger = new PickLargerRule();
        }
        /// <summary>
        /// Used for "&lt;=" with "&lt;=": the smaller bound wins, so "&lt;= 3" and "&lt;= 5" give
        /// "&lt;= 3".
        /// </summary>
        protected class PickSmallerRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                int v = i.GetColumn().CompareWith(j.GetColumn());
                return new Criterion[] { v <= 0 ? i : j };
            }

            public static CriterionRule SharedPickSmaller = new PickSmallerRule();
        }

        /// <summary>
        /// Same choice as PickLargerRule, used for "&gt;" with "&gt;".
        /// </summary>
        protected sealed class PickLargerSealedRule : PickLargerRule {
            public static CriterionRule SharedPickLargerSealed = new PickLargerSealedRule();
        }
        /// <summary>
        /// Same choice as PickSmallerRule, used for "&lt;" with "&lt;".
        /// </summary>
        protected sealed class PickSmallerSealedRule : PickSmallerRule {
            public static CriterionRule SharedPickSmallerSealed = new PickSmallerSealedRule();
        }

        /// <summary>
        /// Used for "=" first and "&gt;=" second: "= 5" with "&gt;= 3" keeps "= 5", while "= 2"
        /// with "&gt;= 3" gives nothing.
        /// </summary>
        protected class KeepIfNotLessRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) < 0)
                    return new Criterion[0];
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepIfNotLess = new KeepIfNotLessRule();
        }
        /// <summary>
        /// Used for "=" first and "&lt;=" second: the equality survives only if its value does not
        /// exceed the bound.
        /// </summary>
        protected class KeepIfNotGreaterRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) > 0)
                    return new Criterion[0];
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepIfNotGreater = new KeepIfNotGreaterRule();
        }

        /// <summary>
        /// Used for "=" first and "&gt;" second: "= 5" with "&gt; 5" gives nothing because the
        /// bound is strict.
        /// </summary>
        protected class KeepIfGreaterRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) <= 0)
                    return new Criterion[0];
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepIfGreater = new KeepIfGreaterRule();
        }
        /// <summary>
        /// Used for "=" first and "&lt;" second: the equality survives only below the bound.
        /// </summary>
        protected class KeepIfLessRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) >= 0)
                    return new Criterion[0];
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepIfLess = new KeepIfLessRule();
        }

        /// <summary>
        /// The Reversed rules swap the two criteria before applying their base rule, so the same
        /// test serves the mirrored table cell; here "&gt;= 3" first and "= 5" second keep "= 5".
        /// </summary>
        protected sealed class ReversedKeepIfNotLessRule : KeepIfNotLessRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }
            public static CriterionRule SharedReversedKeepIfNotLess = new ReversedKeepIfNotLessRule();
        }

        /// <summary>
        /// Used for "&gt;=" first and "&lt;=" second: equal bounds collapse into a new "="
        /// criterion with binding 1 ("&gt;= 4" and "&lt;= 4" give "= 4"), a lower bound above the
        /// upper one gives nothing, and otherwise both bounds stay.
        /// </summary>
        protected class MergeEqualRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                int r = i.GetColumn().CompareWith(j.GetColumn());
                if (r == 0) {
                    Criterion k = new Criterion(i.GetColumn(), ComparisonType.EQUAL, (CriterionBinding)1);
                    return new Criterion[] { k };
                }
                if (r >= 0)
                    return new Criterion[0];
                return new Criterion[] { i, j };
            }

            public static CriterionRule SharedMergeEqual = new MergeEqualRule();
        }
        /// <summary>
        /// Used for "&gt;=" first and "&gt;" second: when the first bound is not larger, the strict
        /// bound wins, so "&gt;= 5" and "&gt; 5" give "&gt; 5"; otherwise the first stays.
        /// </summary>
        protected class PickOtherRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) <= 0)
                    return new Criterion[] { j };
                return new Criterion[] { i };
            }

            public static CriterionRule SharedPickOther = new PickOtherRule();
        }

        /// <summary>
        /// Used for "&gt;=" first and "&lt;" second: "&gt;= 5" with "&lt; 5" is empty, while "&gt;=
        /// 3" with "&lt; 5" keeps both.
        /// </summary>
        protected class KeepLessOrBothRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) >= 0)
                    return new Criterion[0];
                return new Criterion[] { i, j };
            }

            public static CriterionRule SharedKeepLessOrBoth = new KeepLessOrBothRule();
        }
        protected sealed class ReversedKeepIfNotGreaterRule : KeepIfNotGreaterRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedKeepIfNotGreater = new ReversedKeepIfNotGreaterRule();
        }
        protected sealed class ReversedMergeEqualRule : MergeEqualRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedMergeEqual = new ReversedMergeEqualRule();
        }
        /// <summary>
        /// Used for "&lt;=" first and "&gt;" second: "&lt;= 3" with "&gt; 3" is empty, while "&lt;=
        /// 5" with "&gt; 3" keeps both.
        /// </summary>
        protected class KeepGreaterOrBothRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) <= 0)
                    return new Criterion[0];
                return new Criterion[] { i, j };
            }

            public static CriterionRule SharedKeepGreaterOrBoth = new KeepGreaterOrBothRule();
        }
        /// <summary>
        /// Used for "&lt;=" first and "&lt;" second: the first is kept only when its bound is
        /// strictly smaller; on a tie the strict "&lt;" is kept.
        /// </summary>
        protected class PickFirstIfLessRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                int r = i.GetColumn().CompareWith(j.GetColumn());
                return new Criterion[] { r < 0 ? i : j };
            }

            public static CriterionRule SharedPickFirstIfLess = new PickFirstIfLessRule();
        }

        protected sealed class ReversedKeepIfGreaterRule : KeepIfGreaterRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedKeepIfGreater = new ReversedKeepIfGreaterRule();
        }
        protected sealed class ReversedPickOtherRule : PickOtherRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedPickOther = new ReversedPickOtherRule();
        }
        protected sealed class ReversedKeepGreaterOrBothRule : KeepGreaterOrBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedKeepGreaterOrBoth = new ReversedKeepGreaterOrBothRule();
        }
        /// <summary>
        /// Used for "&gt;" first and "&lt;" second: an empty range such as "&gt; 5" with "&lt; 5"
        /// gives nothing; otherwise both stay.
        /// </summary>
        protected class DropOrKeepBothRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                if (i.GetColumn().CompareWith(j.GetColumn()) >= 0)
                    return new Criterion[0];
                return new Criterion[] { i, j };
            }

            public static CriterionRule SharedDropOrKeepBoth = new DropOrKeepBothRule();
        }

        protected sealed class ReversedKeepIfLessRule : KeepIfLessRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedKeepIfLess = new ReversedKeepIfLessRule();
        }
        protected sealed class ReversedKeepLessOrBothRule : KeepLessOrBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedKeepLessOrBoth = new ReversedKeepLessOrBothRule();
        }
        protected sealed class ReversedPickFirstIfLessRule : PickFirstIfLessRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedPickFirstIfLess = new ReversedPickFirstIfLessRule();
        }
        protected sealed class ReversedDropOrKeepBothRule : DropOrKeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return base.Apply(j, i);
            }

            public static CriterionRule SharedReversedDropOrKeepBoth = new ReversedDropOrKeepBothRule();
        }

        /// <summary>
        /// Also used for every IS pairing with a range, "=" or IS NOT, and for an IS NOT first and
        /// IS second.
        /// </summary>
        protected class DropAllRule : KeepBothRule {
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return new Criterion[0];           // no criteria needed
            }

            public static CriterionRule SharedDropAll = new DropAllRule();
        }
        /// <summary>
        /// Behaves exactly like DropAllRule; it only gives those table cells an instance of their
        /// own.
        /// </summary>
        protected sealed class DropAllDerivedRule : DropAllRule {
            public static CriterionRule SharedDropAllDerived = new DropAllDerivedRule();
        }
        protected sealed class KeepFirstRule : KeepBothRule {    // the first criterion stays
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return new Criterion[] { i };
            }

            public static CriterionRule SharedKeepFirst = new KeepFirstRule();
        }
        protected sealed class KeepSecondRule : KeepBothRule {    // the second criterion stays
            protected override Criterion[] Apply(Criterion i, Criterion j) {
                return new Criterion[] { j };
            }

            public static CriterionRule SharedKeepSecond = new KeepSecondRule();
        }
    }
    class CriteriaGroup : ItemList3<Criterion> {
        /// <summary>
        /// Returns a new group of the criteria that satisfy k, or null rather than an empty group
        /// when none do; callers treat null as the group vanishing.
        /// </summary>
        public CriteriaGroup FilterBy(CriterionBinding k) {
            CriteriaGroup m = null;
            using (CollectionEnumerator<Criterion> qm = i()) {
				while (qm.MoveNext()) { Criterion item = qm.get_Current();
                    if (item.IsSatisfiedBy(k)) {
                        if (m == null)
                            m = new CriteriaGroup();
                        m.Add(item);
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Criteria that the comparer rates equal share one map key, and the group is rebuilt from
        /// the map's values in comparer order (value, then rank).
        /// </summary>
        private void RemoveDuplicates(ICriterionComparer k) {
            if (Sl() < 2)
                return;
            SortedMap<Criterion, Criterion> m = new SortedMap<Criterion, Criterion>(k);
            using (CollectionEnumerator<Criterion> qm = i()) {
				while (qm.MoveNext()) { Criterion item = qm.get_Current();
                    m.ao(item, item);
                }
            }
            Clear();
            foreach (Criterion p in m.Values) {
                Add(p);
            }
        }

        /// <summary>
        /// Only expression criteria, which carry values, are reduced; column-to-column criteria are
        /// set aside in jl and returned with the result. With fewer than two expression criteria
        /// the group itself is returned unchanged.
        /// </summary>
        public CriteriaGroup Simplify(ColumnNode key, ColumnMetaLookup pc, IExecutionContext p) {
            CriteriaGroup jl = null;
            CriteriaGroup an = null;

            if (pc != null)
                key.ResolveDataType(pc);

            using (CollectionEnumerator<Criterion> qm = i()) {
				while (qm.MoveNext()) { Criterion item = qm.get_Current();
                    if (item.GetColumn().IsExpressionColumn()) {
                        if (an == null)
                            an = new CriteriaGroup();
                        an.Add(item);
                    }
                    else {
                        if (jl == null)
                            jl = new CriteriaGroup();
                        jl.Add(item);
                    }
                }
            }

            if (an == null || an.Sl() < 2)
                return this;

            if (jl == null)
                jl = new CriteriaGroup();

            // Duplicates go first; if that leaves a single criterion, it simply joins the column
            // criteria.
            an.RemoveDuplicates(p.cf());

            if (an.Sl() < 2) {
                using (CollectionEnumerator<Criterion> qm = an.i()) {
                    while (qm.MoveNext()) {
                        Criterion c = qm.get_Current();
                        jl.Add(c);
                    }
                }
                return jl;
            }

            ItemList3<Criterion> h = new ItemList3<Criterion>();
            Criterion lhs = an[0];

            // Folds the sorted criteria pairwise. Example: ">= 3", "<= 4", ">= 5" first gives [">=
            // 3", "<= 4"], and because both were kept lhs becomes "<= 4"; then ">= 5" against "<=
            // 4" is empty, so the whole group collapses.
            for (int j = 1; j < an.Sl(); j++) {
                Criterion rhs = an[j];

                Criterion[] res = rhs.Intersect(lhs, key.GetDataType(), p);
                if (res == null)
                    return null;

                if (res.Length == 0) {
                    // The column criteria are discarded as well, so an empty group marks a
                    // conjunction that can never hold.
                    jl.Clear();
                    return jl;                      // lhs AND rhs = FALSE => no result set
				}
                foreach (Criterion item in res) {
                    // After a single result, that result becomes the next left side; after two
                    // results, the current right-hand criterion does.
                    lhs = item;
                    h.Add(item);
                }
                if (res.Length > 1)
                    lhs = rhs;
            }

            using (CollectionEnumerator<Criterion> qm = h.i()) {
				while (qm.MoveNext()) { Criterion item = qm.get_Current();
                    jl.Add(item);
                }
            }

            return jl;
        }
    }
    class CriteriaDisjunction : ItemList3<CriteriaGroup> {
        /// <summary>
        /// The column that every group's criteria refer to; ToSqlCriteria uses it as the left side
        /// of each comparison.
        /// </summary>
        public ColumnNode Anchor;
        private CriteriaDisjunction(ColumnNode key) : base() {
            Anchor = key;
        }
        public CriteriaDisjunction(ColumnNode key, CriteriaGroup jl) : base() {
            Anchor = key;
            Add(jl);
        }

        public ColumnNode GetAnchor() {
            return Anchor;
        }

        private bool IsRangeOnAnchor(Criterion atom) {
            // True only for <, <=, =, >= and > on the anchor column itself; IS and IS NOT do not
            // count.
            if (!Anchor.Equals(atom.GetColumn()))
                return false;
            ComparisonType cType = atom.GetComparison();
            if (cType == ComparisonType.SMALLER || cType == ComparisonType.SMALLER_EQUAL 
                    || cType == ComparisonType.EQUAL || cType == ComparisonType.BIGGER_EQUAL 
                    || cType == ComparisonType.BIGGER)
                return true;
            return false;
        }

        private CriteriaDisjunction Filter(CriterionBinding bindings, ColumnMetaLookup pc, IExecutionContext p) {
            CriteriaDisjunction res = null;
            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    // A group left with no criteria after filtering ends the filter with null for
                    // the whole disjunction.
                    CriteriaGroup dis = group.FilterBy(bindings);
                    if (dis == null)
                        return null;

                    if (bindings == (CriterionBinding)1)  // optimization
                        dis = dis.Simplify(GetAnchor(), pc, p);

                    if (dis != null) {
                        if (res == null)
                            res = new CriteriaDisjunction(GetAnchor());
                        if (dis.Sl() > 0)
                            res.Add(dis);
                    }
                    if (dis == null && res != null && res.Sl() == 0)
                        res = null;    // do not store a blank product
                }
            }
            return res;
        }

        public CriteriaDisjunction Intersect(CriteriaDisjunction x, CriterionBinding bindings, ColumnMetaLookup pc, IExecutionContext p) {   // x = AND lhs
            // With no second disjunction this is a plain filter. Otherwise the filtered groups of
            // this disjunction and then of x are collected as they are into one new disjunction,
            // without simplification, and any group that filters to null makes the result null.
            if (x == null)
                return Filter(bindings, pc, p);

            CriteriaDisjunction res = null;

            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    CriteriaGroup dis = group.FilterBy(bindings);
                    if (dis == null)
                        return null;

                    if (res == null)
                        res = new CriteriaDisjunction(GetAnchor(), dis);
                    else
                        res.Add(dis);
                }
            }
            using (CollectionEnumerator<CriteriaGroup> qm = x.i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    CriteriaGroup dis = group.FilterBy(bindings);
                    if (dis == null)
                        return null;

                    if (res == null)
                        res = new CriteriaDisjunction(GetAnchor(), dis);
                    else
                        res.Add(dis);
                }
            }
            Contract.A(res != null, "wrong disjunction");
            return res;
        }

        public CriteriaDisjunction Union(CriteriaDisjunction y, CriterionBinding bindings, ColumnMetaLookup pc, IExecutionContext p) { // y = OR lhs
            // With no second disjunction this is a plain filter. Otherwise every group of this
            // disjunction is paired with every group of y, so 2 groups times 3 groups give up to 6
            // combined groups.
            if (y == null)
                return Filter(bindings, pc, p);

            CriteriaDisjunction res = null;

            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup outer = qm.get_Current();
                    using (CollectionEnumerator<CriteriaGroup> qm2 = y.i()) {
                        while (qm2.MoveNext()) { CriteriaGroup inner = qm2.get_Current();
                            // FilterBy returns new groups, so appending the inner criteria to k
                            // leaves the stored groups untouched.
                            CriteriaGroup k = outer.FilterBy(bindings);
                            CriteriaGroup yky = inner.FilterBy(bindings);
                            CriteriaGroup xk;
                            if (k == null) {
                                xk = yky;
                            }
                            else if (yky == null) {
                                xk = k;
                            }
                            else {
                                xk = k;
                                using (CollectionEnumerator<Criterion> qm3 = yky.i()) {
                                    while (qm3.MoveNext()) { Criterion t = qm3.get_Current();
                                        xk.Add(t);
                                    }
                                }
                            }

                            if (xk != null) {
                                if (bindings == (CriterionBinding)1)  // optimization
                                    xk = xk.Simplify(GetAnchor(), pc, p);

                                if (xk != null) {
                                    if (res == null)
                                        res = new CriteriaDisjunction(GetAnchor());
                                    if (xk.Sl() > 0)
                                        res.Add(xk);
                                }
                            }
                            if (xk == null && res != null && res.Sl() == 0)
                                res = null;    // do not store a blank product
                        }
                    }
                }
            }

            return res;
        }

        public bool SameAnchor(CriteriaDisjunction other) {
            return (Anchor.CompareWith(other.Anchor) == 0);
        }

        /// <summary>
        /// Removes the anchor's own range criteria from each group and keeps the rest. A group with
        /// nothing left, or with nothing that passes the binding, makes the whole result null.
        /// </summary>
        public CriteriaDisjunction RestrictTo(CriterionBinding bindings) {
            CriteriaDisjunction ret = null;

            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    CriteriaGroup cj = null;

                    using (CollectionEnumerator<Criterion> qm2 = group.i()) {
                        while (qm2.MoveNext()) { Criterion atom = qm2.get_Current();
                            if (!IsRangeOnAnchor(atom)) {
                                 if (cj == null)
                                    cj = new CriteriaGroup();
                                cj.Add(atom);
                            }
                        }
                    }
                    if (cj == null)
                        return null;
                    cj = cj.FilterBy(bindings);
                    if (cj == null)
                        return null;
                    if (ret == null)
                        ret = new CriteriaDisjunction(GetAnchor(), cj);
                    else
                        ret.Add(cj);
                }
            }
            return ret;
        }

        public string ToSqlCriteria() {
            // Each group becomes an AND chain of "anchor op value" conditions and the groups are
            // joined by OR, for example (a >= 3 AND a <= 4) OR a = 9. A criterion that cannot
            // become SQL sets res to null, which ends both loops and returns null.
            SqlExpression ke = GetAnchor().i().Sx();
            SqlConditionNode res = null;
            SqlConditionNode fr = null;
            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    SqlConditionNode cj = null;
                    
                    using (CollectionEnumerator<Criterion> qm2 = group.i()) {
                        while (qm2.MoveNext()) { Criterion atom = qm2.get_Current();
                            SqlExpression r = atom.ToSqlExpression();
                            if (r == null) {
                                res = null;
                                break;
                            }

                            res = new SqlCriteria(ke, atom.GetComparison(), r);
                            if (cj == null) {
                                cj = res;
                            }
                            else {
                                res = new SqlCondition(cj, SqlLogicalOperator.And, res);
                                cj = res;
                            }
                        }
                    }
                
                    if (res == null)
                        break;

                    if (fr == null) {
                        fr = res;
                    }
                    else {
                        res = new SqlCondition(fr, SqlLogicalOperator.Or, res);
                        fr = res;
                    }
                }
            }
            if (res != null) {
                return SqlBuilder.CreateBuilder().BuildCriteria(res);
            }
            return null;
        }

        public bool IsEmpty() {
            // True when there are no groups or every group is empty.
            using (CollectionEnumerator<CriteriaGroup> qm = i()) {
                while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                    if (group.Sl() > 0)
                        return false;
                }
            }
            return true;
        }
    }
    class ColumnEquivalences : ItemList3<System.Collections.Generic.HashSet<ColumnNode>> {
        /// <summary>
        /// Puts k into the set that holds l. If k already sits in another set, that set is merged
        /// into l's and removed. If no set holds l, a new set holding only k is added, and l itself
        /// is not added. For example, AddLink(a, a) creates {a}, and AddLink(b, a) then gives {a,
        /// b}.
        /// </summary>
        public void AddLink(ColumnNode k, ColumnNode l) {
            System.Collections.Generic.HashSet<ColumnNode> x = null;
            using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = this.i()) {
				while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> set = qm.get_Current();
                    if (set.Contains(l)) {
                        x = set;
                        break;
                    }
                }
            }
            if (x != null) {
                System.Collections.Generic.HashSet<ColumnNode> j = null;
                using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = this.i()) {
					while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> hc = qm.get_Current();
                        if (hc.Contains(k)) {
                            j = hc;
                            break;
                        }
                    }
                }
                if (j != null && j != x) { // merge sets
                    foreach (ColumnNode d in j) {
                        x.Add(d);
                    }
                    Remove(j);
                    return;
                }
                x.Add(k);
                return;
            }
            
            System.Collections.Generic.HashSet<ColumnNode> m = new System.Collections.Generic.HashSet<ColumnNode>();
            m.Add(k);
            Add(m);
        }

        /// <summary>
        /// Collects the operands of every set whose alias matches the table's alias; returns null
        /// when none match.
        /// </summary>
        public ItemList3<ConditionOperand> FindByTable(SqlTable x) {
            ItemList3<ConditionOperand> ret = null;
            
            using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = i()) {
				while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> set = qm.get_Current();
				    foreach (ColumnNode node in set) {
                        ConditionOperand y = node.i();
                        if (StringHelper.J(y.Sp().GetAlias(), x.GetAlias())) {
                            if (ret == null)
                                ret = new ItemList3<ConditionOperand>();
                            ret.Add(y);
                        }
				    }
				}
			}
            return ret;
        }

        /// <summary>
        /// Finds the set that holds an operand with g's column name and alias; if several sets
        /// match, the last one scanned is used. It then returns a different operand from that set
        /// that belongs to table tb, or null.
        /// </summary>
        public ConditionOperand FindPartner(ConditionOperand g, SqlTable tb) {
            System.Collections.Generic.HashSet<ColumnNode> d = null;
            ConditionOperand o = null;
            using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = i()) {
				while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> set = qm.get_Current();
                    foreach (ColumnNode node in set) {
                        ConditionOperand c = node.i();
                        if (StringHelper.J(c.Sw(), g.Sw()) && StringHelper.J(c.Sp().GetAlias(), g.Sp().GetAlias())) {
                            d = set;
                            o = c;
                            break;
                        }
                    }
                }
			}
            if (d == null)
                return null;
            
            foreach (ColumnNode node in d) {
                ConditionOperand x = node.i();
                if (o != x && StringHelper.J(x.Sp().GetAlias(), tb.GetAlias()))
                    return x;
            }
            return null;
        }

        public void RemoveSingletons() { // remove sets holding fewer than two columns
            // Sets are collected first and removed afterwards, so the list is not changed while it
            // is being enumerated.
            ItemList3<System.Collections.Generic.HashSet<ColumnNode>> au = null;
            using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = this.i()) {
				while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> set = qm.get_Current();
                    if (set.Count < 2) {
                        if (au == null)
                            au = new ItemList3<System.Collections.Generic.HashSet<ColumnNode>>();
                        au.Add(set);
                    }
                }
            }
            if (au != null) {
                using (CollectionEnumerator<System.Collections.Generic.HashSet<ColumnNode>> qm = au.i()) {
					while (qm.MoveNext()) { System.Collections.Generic.HashSet<ColumnNode> hc = qm.get_Current();
                        Remove(hc);
                    }
                }
            }
        }
    }
}
