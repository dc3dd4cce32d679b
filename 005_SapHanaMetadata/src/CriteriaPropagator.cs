/*
 * Groups the columns of a join into sets of columns that the tables' criteria declare equal. The
 * constructor runs Build once over the table list. Build passes each table to BuildModel, which
 * handles a nested join before its partner table and threads one shared ColumnEquivalences through
 * every call. Each criterion key is linked to itself and to every non-expression column it is
 * compared EQUAL with. One-column sets are then dropped, the sets are printed when tracing is on,
 * and GetResult returns null when nothing is left.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata {
    class CriteriaPropagator : ItemList3<TableColumnCriteria> {
        /// <summary>
        /// Null when propagation is switched off, when no table yields criteria, or when every set
        /// held fewer than two columns.
        /// </summary>
        private ColumnEquivalences model;
        public CriteriaPropagator(ItemList3<SqlTable> jk, ITableCriteriaSource e, ColumnMetaLookup pc) : base() {
            Build(jk, e, pc);
        }

        private ColumnEquivalences BuildModel(SqlTable k, ITableCriteriaSource e, ColumnMetaLookup pc, ColumnEquivalences accModel) {
            // For a nested join, the nested table's links go into the same accumulator first, and
            // the loop then continues with the table it joins to, so both sides end up in one
            // model.
            if (k.IsNestedJoinTable()) { // prepare nested model
                k = k.GetNestedJoin();
                accModel = BuildModel(k, e, pc, accModel);
                k = k.GetJoin().GetTable();
            }

            // A null result means this table contributes no keys, and the accumulator passes
            // through unchanged, possibly still null.
            TableColumnCriteria u = e.i(k, -1, (CriterionBinding)1, pc);

            if (u == null) {
                return accModel;
            }

            foreach (ColumnNode key in u.Keys) {
                // Created lazily, so the model stays null until some table actually has a
                // criterion key.
                if (accModel == null) {
                    accModel = new ColumnEquivalences();
                }
                // The self-link gives the key a set of its own even if no partner column turns up.
                accModel.AddLink(key, key);
                using (CollectionEnumerator<CriteriaGroup> qm = u.MU(key).i()) {
					while (qm.MoveNext()) { CriteriaGroup group = qm.get_Current();
                        using (CollectionEnumerator<Criterion> qm2 = group.i()) {
							while (qm2.MoveNext()) { Criterion atom = qm2.get_Current();
                                ColumnNode key2 = atom.GetColumn();
                                if (!key2.IsExpressionColumn()) {
                                    // The CompareWith test skips the key itself. AddLink(key2,
                                    // key) puts key2 into the key's set, or merges the two sets
                                    // when key2 already belongs to another one.
                                    if (atom.GetComparison() == ComparisonType.EQUAL && key.CompareWith(key2) != 0) {
                                        accModel.AddLink(key2, key);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return accModel;
        }

        private void Build(ItemList3<SqlTable> jk, ITableCriteriaSource e, ColumnMetaLookup pc) {
            if (QueryExecutionModel.ExtraFlag) // switched off
                return;

            ColumnEquivalences accModel = null;
            using (CollectionEnumerator<SqlTable> qm = jk.i()) {
				while (qm.MoveNext()) { SqlTable kt = qm.get_Current();
                    accModel = BuildModel(kt, e, pc, accModel);
                }
            }
            if (accModel != null) {
                // One-column sets state no equivalence, so they are removed before tracing and
                // before the emptiness check below.
                accModel.RemoveSingletons();
                if (QueryExecutionModel.TracingEnabled) {
                    if (accModel.Sl() > 0)
                        Console.Out.WriteLine("ON criteria propagation (equal source columns) -->>");
                    using (CollectionEnumerator<HashSet<ColumnNode>> qm = accModel.i()) {
						while (qm.MoveNext()) { HashSet<ColumnNode> di = qm.get_Current();
                            TextBuilder s = new TextBuilder();
                            bool first = false;
                            foreach (ColumnNode c in di) {
                                if (first)
                                    s.acM(" == ");
                                s.acM(c.GetAliasName()).acM(".").acM(c.i().Sw());
                                first = true;
                            }
                            Console.Out.WriteLine(s);
                        }
                    }
                }
            }
            // A model that is empty after singleton removal counts the same as no model.
            model = accModel == null || accModel.Sl() == 0 ? null : accModel;
        }

        public ColumnEquivalences GetResult() {
            return model;
        }
    }
}
