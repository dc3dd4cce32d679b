/*
 * Evaluates a formula column over rows that may be split into partitions by a group expression and
 * ordered by an order expression. Attach finds these two expressions among the child nodes and
 * creates the partition map and the ordered-row map for them. Register is then called for each
 * input row, and ResolveGroups runs afterwards to evaluate the stored partitions or to walk the
 * ordered rows. SetState stores the frame values that the overrides of GetFrameStart,
 * IsFrameExclusive, GetFrameEnd and ResolveValue hand back during evaluation. Each row's result is
 * written into the row slot whose index GetMaxLength() returns.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata {
    sealed class FormulaColumn : AggregateColumn, dd, IExpression, IColumnSource {
        /// <summary>
        /// Partition map keyed by the group expression's key; each stored representative row's end
        /// index counts the rows registered for its partition.
        /// </summary>
        private ISqlVisitor groupRows;
        private IExpression groupExpression = null;
        /// <summary>
        /// Rows keyed by their order key; filled by Register and emptied at the end of
        /// ResolveGroups.
        /// </summary>
        private IOrderedMap<OrderByKey, IArgumentList> orderedRows;
        private IExpression orderExpression = null;
        /// <summary>
        /// First row registered when there is neither grouping nor ordering; it is the aggregation
        /// target shared by all rows.
        /// </summary>
        private IArgumentList defaultRow = null;
        /// <summary>
        /// Index into the source row of the value that ResolveValue returns for a null row; set by
        /// SetSelectedIndex.
        /// </summary>
        private int sourceIndex = 0;
        private IValue sourceValue = null;
        /// <summary>
        /// This field and the next two are returned as frame start, frame exclusiveness and frame
        /// end, and are written only by SetState.
        /// </summary>
        private int changeLevel;
        private bool rowCopied;
        private int divisionCount;

        /// <summary>
        /// A formula without parameters is unified with a literal true operand, so it still has an
        /// operand to evaluate.
        /// </summary>
        public FormulaColumn(SqlFormulaColumn f, IExpression i) : base(f, i) {
            if (f.GetParameters() == null || f.GetParameters().Size() == 0) {
                UnifyWith(null, new LiteralOperand(SqlValueExpression.GetTrueValueInstance(), this, ""));
            }
        }

        /// <summary>
        /// Removing and then inserting at the same index keeps the row's length and every other
        /// position unchanged.
        /// </summary>
        private static void ReplaceAt(IArgumentList row, int index, IValue e) {
            row.RemoveAt(index);
            row.Insert(index, e);
        }

        /// <summary>
        /// The value that ResolveValue returns for a null row comes from the source row at sourceIndex.
        /// </summary>
        private void SetState(IArgumentList src, IArgumentList trg, int v, bool p, int diffs) {
            // The frame fields are assigned before EvaluateOrCached(null), so the overrides
            // already return this row's values while the evaluation runs.
            BindContext(trg, GetMaxLength(), false);
            sourceValue = src.Mr(sourceIndex);
            changeLevel = v;
            rowCopied = p;
            divisionCount = diffs;
            EvaluateOrCached(null);
        }

        public IValue AddRow(IArgumentList r1, IArgumentList r2, int level) {
            // Uses the level both as the frame start and as the binding position of r2 before r1
            // is evaluated.
            SetFrameStart(level);
            BindContext(r2, level, true);
            return EvaluateOrCached(r1);
        }

        public void Register(IArgumentList q, int divisions) {
            // Without grouping or ordering, every row shares defaultRow's value in column GetMaxLength().
            if (groupExpression == null && orderExpression == null) {
                EnableAggregation();
                // The first registered row becomes the shared target; every later row receives a
                // copy of the target's slot value.
                if (defaultRow == null)
                    defaultRow = q;
                SetState(q, defaultRow, 0, false, divisions);
                ReplaceAt(q, GetMaxLength(), defaultRow.Mr(GetMaxLength()));
                return;
            }
            if (groupExpression != null) {
                // Without ordering, aggregation happens here at registration time; with ordering
                // it waits for ResolveGroups, which needs all rows sorted first.
                bool first = orderExpression == null;
                EnableAggregation();
                PartitionKey ok = groupExpression.EvaluateWithArgs(q) as PartitionKey;
                ok.Yk(true);
                IArgumentList trg = groupRows.Mo(ok);
                // The first row of a partition is stored as its representative with end index 0
                // and is evaluated against itself with rowCopied true; later rows of the partition
                // evaluate into the representative and take its slot value.
                if (trg == null) {
                    q.SetEndIndex(0);
                    groupRows.ak(ok, (ArgumentList)q);
                    if (first) {
                        SetState(q, q, 0, true, divisions);
                    }
                    trg = q;
                }
                else if (first) {
                    SetState(q, trg, 0, false, divisions);
                    ReplaceAt(q, GetMaxLength(), trg.Mr(GetMaxLength()));
                }
                // Counts the row into its partition, so after three rows of one partition the
                // representative's end index is 3.
                trg.SetEndIndex(trg.GetEndIndex() + 1);
            }

            if (orderExpression != null) {
                OrderByKey oc = orderExpression.EvaluateWithArgs(q) as OrderByKey;
                oc.Yk(false);
                // Under ordering the row is only stored here; its value is computed later in
                // ResolveGroups.
                orderedRows.ao(oc, q);
            }
        }

        public ItemList3<IArgumentList> ResolveGroups(IExecutionContext p) {
            // Without ordering, the default row or each partition representative is evaluated once
            // and null is returned. With ordering, rows are visited in key order, returned in that
            // order, and each receives the running value of its run of equal keys.
            EnableAggregation();
            if (orderExpression == null) {
                if (groupExpression == null) {
                    EvaluateWithArgs(defaultRow);
                    return null;
                }
                foreach (ArgumentList l in groupRows.Sa()) {
                    EvaluateWithArgs(l);
                }
                groupRows.Clear();
                return null;
            }

            ItemList3<IArgumentList> ret = new ItemList3<IArgumentList>();
            IArgumentList prev = null, lastGroup = null;
            OrderByKey min = null;
            // Frame end for rows without grouping: the total number of ordered rows; with grouping
            // it becomes the current partition's row count.
            int lastDiv = orderedRows.Sb().Count;

            using (CollectionEnumerator<OrderByKey> qm = orderedRows.Sb().i()) {
                while (qm.MoveNext()) { OrderByKey oc = qm.get_Current();
                    IArgumentList r = orderedRows.MU(oc);
                    ret.Add(r);
                    int c;
                    if (min == null) {
                        min = oc;
                        prev = r;
                        // The first row always counts as a change (c = 1).
                        c = 1;
                    }
                    else {
                        // A nonzero c means the key differs from the last distinct key; the
                        // finally block restores Yk(false) even if the comparison throws.
                        oc.Yk(true);
                        try {
                            c = oc.d(min, p);
                            if (c != 0) {
                                min = oc;
                            }
                        }
                        finally {
                            oc.Yk(false);
                        }
                    }

                    bool changed = false;
                    ArgumentNode amb;
                    if (c != 0) {
                        ArgumentNode b;
                        if (groupExpression != null) {
                            PartitionKey common = groupExpression.EvaluateWithArgs(r) as PartitionKey;
                            common.Yk(true);
                            IArgumentList newDir = groupRows.Mo(common);
                            // A different representative means the row starts a new partition, so
                            // lastDiv takes that partition's row count.
                            if (newDir != lastGroup) {
                                lastGroup = newDir;
                                changed = true;
                                lastDiv = newDir.GetEndIndex();
                            }
                        }
                        // prev.Clone() stands in for prev from here on. The value is copied with Clone()
                        // before the replacement.
                        prev = prev.Clone();
                        b = ((ArgumentNode)(prev.Mr(GetMaxLength()))).Clone();
                        EvaluateWithArgs(prev);
                        if (changed) { // copied on write
                            // On a group switch, the copy gets Reset() and the change level is forced
                            // to 1.
                            b.Reset();
                            c = 1;
                        }
                        ReplaceAt(prev, GetMaxLength(), b);
                    }
                    // Every row, including rows whose key equals the previous one (c == 0), is
                    // evaluated into prev and then receives prev's slot value.
                    SetState(r, prev, c, changed, lastDiv);
                    amb = ((ArgumentNode)(prev.Mr(GetMaxLength())));
                    // The value is cloned unless IsAggregatorReady() is true, so each row holds
                    // its own copy.
                    if (!IsAggregatorReady())
                        amb = amb.Clone();
                    ReplaceAt(r, GetMaxLength(), amb);
                }
            }

            if (prev != null) { // register lastly saved
                // Evaluation of a target otherwise happens only when the next key differs, so the
                // last run needs this extra call.
                EvaluateWithArgs(prev);
            }
            orderedRows.Clear();
            return ret;
        }

        public bool IsSpecialColumn() {
            // True when the name matches any of five names held in su, compared with
            // StringHelper.J.
            return StringHelper.J(GetName(), su.T) || StringHelper.J(GetName(), su.N) || StringHelper.J(GetName(), su.g) || StringHelper.J(GetName(), su.C) || StringHelper.J(GetName(), su.s);
        }

        override
        public ItemList3<ISqlNode> GetChildren() {
            return base.GetChildren();
        }

        override
        public void Attach(IExecutionContext p) {
            base.Attach(p);
            ItemList3<ISqlNode> a = GetChildren2();
            if (a != null) {
                // Works from a copy of GetChildren2()'s list, because UnifyWith(ov, null) is called for each entry
                // while looping.
                ItemList3<ISqlNode> a1 = new ItemList3<ISqlNode>(); // make a copy
                a1.v(a);
                using (CollectionEnumerator<ISqlNode> qm = a1.i()) {
					while (qm.MoveNext()) { ISqlNode ov = qm.get_Current();
                        // If several children match, the last one assigned wins; every child is
                        // unified with null either way.
                        if (ov.Yw()) {
                            groupRows = new WindowPartitionGroups(p);
                            groupExpression = ov;
                        }
                        else if (ov.Yf()) {
                            orderedRows = new OrderedRowMap<OrderByKey, IArgumentList>(p);
                            orderExpression = ov;
                        }
                        UnifyWith(ov, null);
                    }
                }
            }
            // Aggregation stays disabled after attaching; Register and ResolveGroups enable it
            // again before they evaluate.
            RegisterSource(groupExpression, orderExpression);
            DisableAggregation();
        }

        override
        protected ItemList3<IValue> ResolveChildValues(IArgumentList q) {
            return null;
        }
        override
        protected IValue Evaluate(IArgumentList q) {
            return base.Evaluate(q);
        }
        override
        protected IValue ResolveValue(IArgumentList q) {
            // A null row comes from SetState, so the value is the one stored from the source row.
            if (q != null)
                return base.ResolveValue(q);
            return sourceValue;
        }
        override
        protected int GetFrameStart() {
            return changeLevel;
        }
        override
        protected bool IsFrameExclusive() {
            return rowCopied;
        }
        override
        protected int GetFrameEnd() {
            return divisionCount;
        }

        public void SetSelectedIndex(ItemList3<IExpression> columns) {
            // An empty list leaves sourceIndex unchanged.
            if (columns.Sl() > 0) {
                sourceIndex = columns.Mr(0).GetMaxLength();
            }
        }

        public override bool InnerIsWindowed() {
            return false;
        }

        public override bool InnerIsNullable() {
            return false;
        }

        override
        public bool InnerIsOrdered() {
            return true;
        }
    }
}
