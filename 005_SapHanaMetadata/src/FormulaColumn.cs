using EvdeFen.Sql;

namespace SapHana.Metadata {
    sealed class FormulaColumn : up, dd, IExpression, IColumnSource {
        private ISqlVisitor groupRows;
        private IExpression groupExpression = null;
        private OE<OC, IArgumentList> orderedRows;
        private IExpression orderExpression = null;
        private IArgumentList defaultRow = null;
        private int sourceIndex = 0;
        private IValue sourceValue = null;
        private int changeLevel;
        private bool rowCopied;
        private int divisionCount;

        public FormulaColumn(SqlFormulaColumn f, IExpression i) : base(f, i) {
            if (f.GetParameters() == null || f.GetParameters().Size() == 0) {
                x(null, new xT(SqlValueExpression.GetTrueValueInstance(), this, ""));
            }
        }

        /// <summary>
        /// Keeps the row length and positions: index 2 of [a,b,c,d] gets e, giving [a,b,e,d].
        /// </summary>
        private static void ReplaceAt(IArgumentList row, int index, IValue e) {
            row.RemoveAt(index);
            row.Insert(index, e);
        }

        /// <summary>
        /// The value that aE returns for a null row comes from the source row at sourceIndex.
        /// </summary>
        private void SetState(IArgumentList src, IArgumentList trg, int v, bool p, int diffs) {
            f(trg, ah(), false);
            sourceValue = src.Mr(sourceIndex);
            changeLevel = v;
            rowCopied = p;
            divisionCount = diffs;
            Yl(null);
        }

        public IValue AddRow(IArgumentList r1, IArgumentList r2, int level) {
            Ya(level);
            f(r2, level, true);
            return Yl(r1);
        }

        public void Register(IArgumentList q, int divisions) {
            // Without grouping or ordering, every row shares defaultRow's value in column ah().
            if (groupExpression == null && orderExpression == null) {
                i();
                if (defaultRow == null)
                    defaultRow = q;
                SetState(q, defaultRow, 0, false, divisions);
                ReplaceAt(q, ah(), defaultRow.Mr(ah()));
                return;
            }
            if (groupExpression != null) {
                bool first = orderExpression == null;
                i();
                OK ok = groupExpression.Yb(q) as OK;
                ok.Yk(true);
                IArgumentList trg = groupRows.Mo(ok);
                // The first row of a group is stored as the group's target, and its counter starts
                // at 0.
                if (trg == null) {
                    q.Yp(0);
                    groupRows.ak(ok, (OL)q);
                    if (first) {
                        SetState(q, q, 0, true, divisions);
                    }
                    trg = q;
                }
                else if (first) {
                    SetState(q, trg, 0, false, divisions);
                    ReplaceAt(q, ah(), trg.Mr(ah()));
                }
                // Counts the rows in each group.
                trg.Yp(trg.Yg() + 1);
            }

            if (orderExpression != null) {
                OC oc = orderExpression.Yb(q) as OC;
                oc.Yk(false);
                orderedRows.ao(oc, q);
            }
        }

        public ItemList3<IArgumentList> ResolveGroups(IExecutionContext p) {
            i();
            if (orderExpression == null) {
                if (groupExpression == null) {
                    Yb(defaultRow);
                    return null;
                }
                foreach (OL l in groupRows.Sa()) {
                    Yb(l as IArgumentList);
                }
                groupRows.Clear();
                return null;
            }

            ItemList3<IArgumentList> ret = new ItemList3<IArgumentList>();
            IArgumentList prev = null, lastGroup = null;
            OC min = null;
            // When no grouping applies, the division count is the number of ordered keys.
            int lastDiv = orderedRows.Sb().Count;

            using (CollectionEnumerator<OC> qm = orderedRows.Sb().i()) {
                while (qm.MoveNext()) { OC oc = qm.get_Current();
                    IArgumentList r = orderedRows.MU(oc);
                    ret.Add(r);
                    int c;
                    if (min == null) {
                        min = oc;
                        prev = r;
                        // The first row always counts as a change.
                        c = 1;
                    }
                    else {
                        oc.Yk(true);
                        try {
                            c = oc.d(min, p);
                            // min moves only when the order key differs, so rows with equal keys
                            // share one step.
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
                            OK common = groupExpression.Yb(r) as OK;
                            common.Yk(true);
                            IArgumentList newDir = groupRows.Mo(common);
                            if (newDir != lastGroup) {
                                lastGroup = newDir;
                                changed = true;
                                lastDiv = newDir.Yg();
                            }
                        }
                        // prev.Yr() stands in for prev from here on. The value is copied with H()
                        // before the replacement.
                        prev = prev.Yr();
                        b = ((ArgumentNode)(prev.Mr(ah()))).H();
                        Yb(prev);
                        if (changed) { // copied on write
                            // On a group switch, the copy gets m() and the change level is forced
                            // to 1.
                            b.m();
                            c = 1;
                        }
                        ReplaceAt(prev, ah(), b);
                    }
                    SetState(r, prev, c, changed, lastDiv);
                    amb = ((ArgumentNode)(prev.Mr(ah())));
                    if (!X())
                        amb = amb.H();
                    ReplaceAt(r, ah(), amb);
                }
            }

            // The last pending row has not been passed to Yb in the loop, so it is passed here.
            if (prev != null) { // register lastly saved
                Yb(prev);
            }
            orderedRows.Clear();
            return ret;
        }

        public bool IsSpecialColumn() {
            return StringHelper.J(YQ(), su.T) || StringHelper.J(YQ(), su.N) || StringHelper.J(YQ(), su.g) || StringHelper.J(YQ(), su.C) || StringHelper.J(YQ(), su.s);
        }

        override
        public ItemList3<ISqlNode> ao() {
            return base.ao();
        }

        override
        public void ah(IExecutionContext p) {
            base.ah(p);
            ItemList3<ISqlNode> a = K();
            if (a != null) {
                // Works from a copy of K()'s list, because x(ov, null) is called for each entry
                // while looping.
                ItemList3<ISqlNode> a1 = new ItemList3<ISqlNode>(); // make a copy
                a1.v(a);
                using (CollectionEnumerator<ISqlNode> qm = a1.i()) {
					while (qm.MoveNext()) { ISqlNode ov = qm.get_Current();
                        if (ov.Yw()) {
                            groupRows = new xi(p);
                            groupExpression = ov;
                        }
                        else if (ov.Yf()) {
                            orderedRows = new xF<OC, IArgumentList>(p);
                            orderExpression = ov;
                        }
                        x(ov, null);
                    }
                }
            }
            L(groupExpression, orderExpression);
            m();
        }

        override
        protected ItemList3<IValue> aV(IArgumentList q) {
            return null;
        }
        override
        protected IValue aZ(IArgumentList q) {
            return base.aZ(q);
        }
        override
        protected IValue aE(IArgumentList q) {
            if (q != null)
                return base.aE(q);
            return sourceValue;
        }
        override
        protected int ax() {
            return changeLevel;
        }
        override
        protected bool aI() {
            return rowCopied;
        }
        override
        protected int ak() {
            return divisionCount;
        }

        public void SetSelectedIndex(ItemList3<IExpression> columns) {
            if (columns.Sl() > 0) {
                // Only the first selected column supplies the source index.
                sourceIndex = columns.Mr(0).ah();
            }
        }

        public override bool ar() {
            return false;
        }

        public override bool Yx() {
            return false;
        }

        override
        public bool YI() {
            return true;
        }
    }
}
