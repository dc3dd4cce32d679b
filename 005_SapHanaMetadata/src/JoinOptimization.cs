/*
 * Supports the execution of SQL queries by swapping the two tables of a join, capping how many
 * rows a result set hands out, finding medians by selection and caching column metadata.
 * JoinInversionModifier takes its table pair from a RetryException and rebuilds the statement's
 * join tree with the tables exchanged and the join type mirrored, then splits unqualified star
 * columns per table. RowLimitedResultSet and PagedResultSet wrap an inner result set, track their
 * own position against a limit and forward every other call. MedianSelector partitions values
 * around medians of groups of nine, and ColumnMetaLookup fills its cache with a whole table's
 * columns on the first miss. QueryExecutor2 and NegatedCondition are the execution and
 * NOT-evaluation nodes.
 */
namespace SapHana.Metadata {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using EvdeFen.Sql;

    // NOTE: Swaps the two tables of a join so that a pushed LIMIT can be applied to the first table.
    internal sealed class JoinInversionModifier : EvdeFen.Sql.SqlModifier {

        /// <summary>
        /// The statement being rewritten; Modify only expands wildcards when it is handed this
        /// exact instance.
        /// </summary>
        private EvdeFen.Sql.SqlSelectStatement select;
        /// <summary>
        /// Starts as the pair's left table and is replaced by the rebuilt table once Visit reaches
        /// it, so later reference checks and wildcards use the new object.
        /// </summary>
        private EvdeFen.Sql.SqlTable leftTable; 
        private EvdeFen.Sql.SqlTable rightTable;

        /// <summary>
        /// Requires a select statement whose own table is the pair's left table; any other
        /// statement throws before a field is set. The cast of retry.u() throws if that value is
        /// not a TablePair.
        /// </summary>
        public JoinInversionModifier(EvdeFen.Sql.SqlStatement statement, RetryException retry) {
            if (QueryExecutionModel.TracingEnabled) {
                QueryExecutionModel.TraceMessage("!!! 2-tables join inversion required to proceed with pushed LIMIT optimization.");
            }
            TablePair pair = (TablePair) retry.u();
            leftTable = pair.GetLeft();
            rightTable = pair.GetRight();
            if (!(statement is EvdeFen.Sql.SqlSelectStatement) || statement.GetTable() != leftTable) {
                throw new System.Exception("Internal join modification error.");
            }
            select = (EvdeFen.Sql.SqlSelectStatement) statement;
        }

        /// <summary>
        /// LEFT and RIGHT swap because the outer side moves with its table, and INNER and FULL are
        /// symmetric so they stay. Any other join type throws, which aborts the whole rewrite.
        /// </summary>
        private EvdeFen.Sql.JoinType InvertJoinType(EvdeFen.Sql.JoinType joinType) {
            if (joinType == EvdeFen.Sql.JoinType.RIGHT) {
                return EvdeFen.Sql.JoinType.LEFT;
            }
            else if (joinType == EvdeFen.Sql.JoinType.LEFT) {
                return EvdeFen.Sql.JoinType.RIGHT;
            } else if (joinType == EvdeFen.Sql.JoinType.INNER || joinType == EvdeFen.Sql.JoinType.FULL) {
                return joinType;
            }
            throw new System.Exception("Internal join modification error.");
        }

        // NOTE: Fixes tables in star columns to avoid odd field order after inversion.
        private bool ExpandWildcard(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns) {
            // Handles only the first unqualified star per call and returns true, because inserting
            // a column shifts later indexes; the caller loops until a pass finds none.
            for (int index = 0; index < columns.Size(); index++) {
                EvdeFen.Sql.SqlColumn column = columns.Get(index);
                if (column.GetTable() == null && column.GetColumnName().Equals("*")) {
                    // Both wildcards are built from the current field values, which after the
                    // visits are the rebuilt tables rather than the originals.
                    EvdeFen.Sql.SqlWildcardColumn rightWildcard = new EvdeFen.Sql.SqlWildcardColumn(rightTable);
                    EvdeFen.Sql.SqlWildcardColumn leftWildcard = new EvdeFen.Sql.SqlWildcardColumn(leftTable);
                    columns.Set(index, leftWildcard);
                    columns.Add(index, rightWildcard);
                    return true;
                }
            }
            return false;
        }

        protected override bool Modify(EvdeFen.Sql.SqlStatement statement) {
            // The base pass runs first so the Visit overrides have already swapped the tables and
            // updated leftTable and rightTable before the wildcards are built from them.
            bool modified = base.Modify(statement);
            if (modified && statement == select) {
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = select.GetColumns();
                while (this.ExpandWildcard(columns));
            }
            return modified;
        }

        /// <summary>
        /// The ON condition is reused unchanged, since swapping operands does not alter what it
        /// compares; only the type is mirrored and the joined table visited.
        /// </summary>
        protected override EvdeFen.Sql.SqlJoin Visit(EvdeFen.Sql.SqlJoin join) {
            if (join == null) {
                return null;
            }
            EvdeFen.Sql.SqlConditionNode condition = join.GetCondition();
            return new EvdeFen.Sql.SqlJoin(this.InvertJoinType(join.GetJoinType()), Visit(join.GetTable()), condition, join.IsEach(), join.HasOuter());
        }

        /// <summary>
        /// Tables are matched by reference. With FROM A LEFT JOIN B, visiting A starts a builder
        /// from B and attaches A's visited join, and inside it visiting B yields a copy of A with
        /// the join type now RIGHT, giving B RIGHT JOIN A.
        /// </summary>
        protected override EvdeFen.Sql.SqlTable Visit(EvdeFen.Sql.SqlTable table) {
            if (table == leftTable) {
                // The builder captures the original rightTable before the nested Visit replaces
                // that field, so the copy still holds the original table's settings.
                EvdeFen.Sql.SqlTable swapped = new EvdeFen.Sql.SqlTable.Builder(rightTable).SetJoin(Visit(table.GetJoin())).Build();
                leftTable = swapped;
                return swapped;
            }
            if (table == rightTable) {
                EvdeFen.Sql.SqlTable swapped = new EvdeFen.Sql.SqlTable.Builder(leftTable).SetJoin(Visit(table.GetJoin())).Build();
                rightTable = swapped;
                return swapped;
            }
            // Tables other than the two in the pair pass through untouched.
            return table; 
        }
    }

    /// <summary>
    /// Holds the two tables of the join to invert; JoinInversionModifier receives it from a
    /// RetryException and checks the left one against the statement.
    /// </summary>
    internal sealed class TablePair {
        private EvdeFen.Sql.SqlTable left; 
        private EvdeFen.Sql.SqlTable right;

        public TablePair(EvdeFen.Sql.SqlTable left, EvdeFen.Sql.SqlTable right) {
            this.left = left;
            this.right = right;
        }

        public EvdeFen.Sql.SqlTable GetLeft() {
            return left;
        }

        public EvdeFen.Sql.SqlTable GetRight() {
            return right;
        }
    }

    // NOTE: Implements result-set limit clause (e.g. pushed "LIMIT" by wrapping with row-count limitations).
    internal class RowLimitedResultSet : EvdeFen.Sql.IResultSet {
        private EvdeFen.Sql.IResultSet inner;
        /// <summary>
        /// A negative limit is clamped to zero in the constructor, so Next then fails on its first
        /// call.
        /// </summary>
        private int limit; 
        /// <summary>
        /// Counts rows handed out so far; it is one past the current row, and zero means before the
        /// first row.
        /// </summary>
        private int position;

        public RowLimitedResultSet(EvdeFen.Sql.IResultSet inner, int limit) {
            if (limit < 0) {
                limit = 0;
            }
            this.inner = inner;
            this.limit = limit;
            position = 0;
        }

        /// <summary>
        /// Never fails and never goes below zero, so Previous's result depends only on the inner
        /// set.
        /// </summary>
        private bool StepBack() {
            position--;
            if (position < 0) {
                position = 0;
            }
            return true;
        }

        private bool StepForward() {
            // Checked before the inner set is touched, so the inner cursor never moves past the
            // limit. With limit 2, two calls to Next succeed and the third returns false while the
            // inner set stays on row two.
            if (position >= limit) {
                return false;
            }
            position++;
            return true;
        }

        /// <summary>
        /// Negative rows collapse to -1 so position becomes 0. With limit 3, MoveTo(2) sets
        /// position to 3, so the following Next returns false.
        /// </summary>
        private bool MoveTo(int row) {
            if (row < 0) {
                row = -1;
            }
            if (row >= limit) {
                return false;
            }
            position = row + 1;
            return true;
        }

        public bool Previous() {
            // The inner set moves first; StepBack only runs when that move succeeded.
            return inner.Previous() && StepBack();
        }

        public bool Next() {
            return StepForward() && inner.Next();
        }

        public bool Absolute(int row) {
            // MoveTo works on its own copy of row, so the inner set still gets the caller's
            // original value even when a negative row was clamped.
            return MoveTo(row) && inner.Absolute(row);
        }

        public void Close() {
            inner.Close();
        }

        public EvdeFen.Sql.ColumnInfo[] GetMetadata() {
            return inner.GetMetadata();
        }

        public object GetValue(int column) {
            return inner.GetValue(column);
        }

        public object GetValue(int column, int option) {
            return inner.GetValue(column, option);
        }

        public int GetColumnCount() {
            return inner.GetColumnCount();
        }

        public int GetRowsAffected() {
            return inner.GetRowsAffected();
        }

        public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher) {
            inner.AddNextPageWatcher(watcher);
        }
    }

    // NOTE: Row-count limited result set that also forwards the paging operations.
    internal sealed class PagedResultSet : RowLimitedResultSet, EvdeFen.Sql.IPageResult {
        /// <summary>
        /// The same object as the base's inner set, kept with its paging type; the cast in the base
        /// call throws if it does not also implement IResultSet.
        /// </summary>
        private EvdeFen.Sql.IPageResult page;

        public PagedResultSet(EvdeFen.Sql.IPageResult page, int limit) : base((EvdeFen.Sql.IResultSet) page, limit) {
            this.page = page;
        }

        /// <summary>
        /// The paging calls below go straight to the page and do not update the row count used for
        /// the limit.
        /// </summary>
        public bool SetIndexWithinPage(int index) {
            return page.SetIndexWithinPage(index);
        }

        public int GetRowsInPage() {
            return page.GetRowsInPage();
        }

        public void SetCacheSize(int size) {
            page.SetCacheSize(size);
        }

        public int GetCacheSize() {
            return page.GetCacheSize();
        }

        public bool MoveToFirstPage() {
            return page.MoveToFirstPage();
        }

        public bool NextPage() {
            return page.NextPage();
        }

        public bool IsPagingSupport() {
            return true;
        }
    }

    internal abstract class ConditionalJoinBase : BinaryExpressionBase, IExpression, IColumnSource, IExpressionNode, ISqlNode, IValue {
        private EvdeFen.Sql.SqlConditionNode condition; 
        public abstract EvdeFen.Sql.SqlJoin CreateJoin();

        /// <summary>
        /// The condition is passed to AddSubscriber before it is stored.
        /// </summary>
        public ConditionalJoinBase(string name, IExpression operand, EvdeFen.Sql.SqlConditionNode condition) : base(name, operand) {
            this.AddSubscriber(condition);
            this.condition = condition;
        }

        protected override EvdeFen.Sql.ColumnInfo CreateColumnInfo(int index, int option) {
            // A missing display name becomes an empty string, which fills both label slots of the
            // metadata record.
            string alias = this.GetDisplayName();
            if (alias == null) {
                alias = "";
            }
            return new EvdeFen.Sql.MetaInfo(index, "", "", alias, alias, GetName(), GetAlias(), 3, 0, 1, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }
        public EvdeFen.Sql.SqlConditionNode GetCondition() {
            return this.condition;
        }
    }

    // NOTE: Quickselect-based median implementation using medians of small groups as pivots.
    internal class MedianSelector {
        /// <summary>
        /// Compares through CompareValue with the shared context, so sorting and partitioning order
        /// values the same way.
        /// </summary>
        private MedianSelector.ValueComparer comparer;
        private IExecutionContext context;

        public MedianSelector(IExecutionContext context) {
            comparer = new MedianSelector.ValueComparer(context);
            this.context = context;
        }

        /// <summary>
        /// Sorts a copy taken from the list and picks the middle. For 4,1,3,2 the sorted array is
        /// 1,2,3,4 and the even count averages indexes 1 and 2, giving (2+3)/2.
        /// </summary>
        private IValue SortedMedian(ItemList3<IValue> values) {
            int count = values.Sl();
            IValue[] sorted = values.q(typeof(IValue));
            System.Array.Sort<IValue>(sorted, comparer);
            IValue middle = sorted[count / 2];
            if ((count % 2) == 1) {
                return middle;
            } else {
                return ValueBase.Divide(ValueBase.Add(sorted[count / 2 - 1], middle, context), 2L);
            }
        }

        private IValue ChoosePivot(ItemList3<IValue> values) {
            // Lists shorter than GroupSize are sorted directly; longer ones use the median of
            // group medians, which keeps the pivot close to the middle.
            if (values.Sl() < GroupSize) {
                return this.SortedMedian(values);
            } else {
                ItemList3<ItemList3<IValue>> groups = SplitIntoGroups(values, GroupSize);
                ItemList3<IValue> medians = new ItemList3<IValue>();
                using (CollectionEnumerator<ItemList3<IValue>> enumerator = groups.i()) {
                    while (enumerator.MoveNext()) {
                        ItemList3<IValue> group = enumerator.get_Current();
                        medians.Add(this.SortedMedian(group));
                    }
                }
                return this.MedianOf(medians);
            }
        }

        private ItemList3<ItemList3<IValue>> SplitIntoGroups(ItemList3<IValue> values, int size) {
            ItemList3<ItemList3<IValue>> groups = new ItemList3<ItemList3<IValue>>();
            // The last group may be short: 20 values give groups of 9, 9 and 2.
            for (int start = 0; start < values.Sl(); start += size) {
                ItemList3<IValue> group = new ItemList3<IValue>();
                for (int offset = 0; offset < size; offset++) {
                    int index = start + offset;
                    if (index < values.Sl()) {
                        group.Add(values.Mr(index));
                    }
                }
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Returns the value of zero-based rank n. For 5,1,5,3 with n 2 the pivot is 4, lower holds
        /// 1,3 and higher holds 5,5, so the search recurses into higher with n 0. A single-element
        /// list is returned whatever n is.
        /// </summary>
        private IValue SelectNth(ItemList3<IValue> values, int n) {
            if (values.Sl() == 1) {
                return values.Mr(0);
            }
            IValue pivot = this.ChoosePivot(values);
            ItemList3<IValue> lower = new ItemList3<IValue>();
            ItemList3<IValue> higher = new ItemList3<IValue>();
            // Keeping equal values apart guarantees progress when duplicates match the pivot,
            // since all of them are settled by one rank check.
            ItemList3<IValue> equal = new ItemList3<IValue>();
            using (CollectionEnumerator<IValue> enumerator = values.i()) {
                while (enumerator.MoveNext()) {
                    IValue value = enumerator.get_Current();
                    int comparison = value.CompareValue(pivot, context);
                    if (comparison < 0) {
                        lower.Add(value);
                    } else if (comparison > 0) {
                        higher.Add(value);
                    } else {
                        equal.Add(value);
                    }
                }
            }
            int lowerCount = lower.Sl();
            if (n < lowerCount) {
                return this.SelectNth(lower, n);
            }
            int equalCount = equal.Sl();
            // Any member of equal compares the same as the pivot, so the first one serves for
            // every rank in this range.
            if (n < lowerCount + equalCount) {
                return equal.Mr(0);
            }
            // The rank is shifted by the values already set aside below or equal to the pivot.
            return this.SelectNth(higher, n - lowerCount - equalCount);
        }

        private IValue ToNumeric(IValue value, int type) {
            // Adding the value to a zero converts it: a decimal zero is used when type is 7 and a
            // double zero otherwise.
            return ValueBase.Add(new ScalarValue(((type == 7) ? decimal.Zero : 0d)), value, context);
        }

        /// <summary>
        /// Used only for choosing pivots; an even count averages the two middle ranks just as
        /// SortedMedian does.
        /// </summary>
        private IValue MedianOf(ItemList3<IValue> values) {
            int count = values.Sl();
            IValue middle = this.SelectNth(values, count / 2);
            if ((count % 2) == 1) {
                return middle;
            } else {
                return ValueBase.Divide(ValueBase.Add(this.SelectNth(values, count / 2 - 1), middle, context), 2L);
            }
        }

        /// <summary>
        /// Each selected element is converted before averaging and the average is converted again.
        /// With 5 values rank 2 is returned; with 4 values ranks 1 and 2 are averaged and halved.
        /// </summary>
        public IValue FindMedian(ItemList3<IValue> values, int type) {
            int count = values.Sl();
            IValue upper = this.SelectNth(values, count / 2);
            upper = this.ToNumeric(upper, type);
            if ((count % 2) == 1) {
                return upper;
            }
            IValue lower = this.SelectNth(values, count / 2 - 1);
            lower = this.ToNumeric(lower, type);
            IValue median = ValueBase.Divide(ValueBase.Add(lower, upper, context), 2L);
            median = this.ToNumeric(median, type);
            return median;
        }

        /// <summary>
        /// The group size shared by ChoosePivot and SplitIntoGroups.
        /// </summary>
        private static int GroupSize = 9;

        public sealed class ValueComparer : System.Collections.Generic.IComparer<IValue> {
            private IExecutionContext context;

            public ValueComparer(IExecutionContext context) {
                this.context = context;
            }

            public int Compare(IValue first, IValue second) {
                return first.CompareValue(second, context);
            }
        }
    }

    internal class ColumnMetaLookup {
        private ConnectionWrapper connection;
        private IndexMap<string, EvdeFen.Sql.ColumnInfo> cache = new IndexMap<string, EvdeFen.Sql.ColumnInfo>();

        public ColumnMetaLookup(ConnectionWrapper connection) {
            this.connection = connection;
        }

        /// <summary>
        /// The catalog is only appended after a schema. For table Orders, column Id and schema
        /// Sales, with the StringHelper.L check on the catalog passing, the key is orders.id@sales.
        /// </summary>
        private string BuildKey(ConditionOperand column) {
            EvdeFen.Sql.SqlTable table = column.Sp();
            TextBuilder key = new TextBuilder(table.GetName()).acM(".").acM(column.Sw());
            string schema = table.GetSchema();
            if (StringHelper.L(schema)) {
                return key.ToString().ToLower();
            }
            key.acM("@").acM(schema);
            string catalog = table.GetCatalog();
            if (StringHelper.L(catalog)) {
                return key.ToString().ToLower();
            }
            key.acM("@").acM(catalog);
            return key.ToString().ToLower();
        }

        /// <summary>
        /// Which parts are appended follows the table's schema and catalog, while the appended text
        /// comes from the column info, so the key has the same shape as the operand's key.
        /// </summary>
        private string BuildKey(EvdeFen.Sql.ColumnInfo info, string catalog, string schema) {
            TextBuilder key = new TextBuilder(info.GetTableName()).acM(".").acM(info.GetColumnName());
            if (StringHelper.L(schema)) {
                return key.ToString().ToLower();
            }
            key.acM("@").acM(info.GetSchemaName());
            if (StringHelper.L(catalog)) {
                return key.ToString().ToLower();
            }
            key.acM("@").acM(info.GetCatalogName());
            return key.ToString().ToLower();
        }

        /// <summary>
        /// Returns null when the operand has no table. A cache miss fetches every column of the
        /// table once and caches all of them, so later lookups on the same table are answered from
        /// the cache.
        /// </summary>
        public EvdeFen.Sql.ColumnInfo FindColumnInfo(ConditionOperand column) {
            EvdeFen.Sql.SqlTable table = column.Sp();
            if (table == null) {
                return null;
            }
            string key = this.BuildKey(column);
            EvdeFen.Sql.ColumnInfo result = null;
            if (cache.ContainsKey(key)) {
                result = cache.i(key);
            }
            else {
                if (QueryExecutionModel.TracingEnabled) {
                    QueryExecutionModel.TraceMessage("[*] Querying meta-data of table '" + table.GetName() + "'");
                }
                EvdeFen.Sql.ColumnInfo[] columns = connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
                bool found = false;
                foreach (EvdeFen.Sql.ColumnInfo info in columns) {
                    string infoKey = this.BuildKey(info, table.GetCatalog(), table.GetSchema());
                    cache.v(infoKey, info);
                    if (StringHelper.J(infoKey, key)) {
                        // A second column matching the same key makes the lookup ambiguous, so
                        // null is returned at once and the remaining columns are not cached.
                        if (found) {
                            return null;
                        }
                        result = info;
                        found = true;
                    }
                }
            }
            return result;
        }
    }

    internal class QueryExecutor2 {
        private PreparedStatement statement;
        private DataAccessBase dataAccess;
        private bool skipEvaluation; 

        public QueryExecutor2(DataAccessBase dataAccess, PreparedStatement statement, bool skipEvaluation) {
            this.statement = statement;
            this.dataAccess = dataAccess;
            this.skipEvaluation = skipEvaluation;
        }

        /// <summary>
        /// count is passed through unchanged, and evaluation runs unless skipEvaluation was set.
        /// </summary>
        public EvdeFen.Sql.IResultSet Execute(int count) {
            EvdeFen.Sql.IResultSet result = null;
            System.Exception error = null;
            try {
                if (QueryExecutionModel.TracingEnabled) {
                    QueryExecutionModel.TraceEnter("*** Turned into the query ***\n\t" + this.statement.GetQuery().GetQuery().GetStatement());
                }
                // TraceExit in the finally block runs even when tracing was not entered, and it
                // receives either the result or the exception.
                result = dataAccess.ExecuteWithEvaluation(this.statement, count, !skipEvaluation);
            }
            catch (System.Exception e) {
                error = e;
                // The bare throw rethrows with the original stack after the error is recorded for
                // TraceExit.
                throw;
            }
            finally {
                QueryExecutionModel.TraceExit(error, result);
            }
            return result;
        }
    }

    internal class NegatedCondition : UnaryExpressionBase, IExpression, IColumnSource, IExpressionNode, ISqlNode, IValue {
        /// <summary>
        /// When set, makes YT return true whatever the base returns.
        /// </summary>
        private bool isForced; 
        private EvdeFen.Sql.SqlConditionNot notCondition;
        private EvdeFen.Sql.SqlJoin join;
        /// <summary>
        /// Set by ah and used by jh's comparison, so ah must run before any value is negated.
        /// </summary>
        private IExecutionContext context;

        public NegatedCondition(EvdeFen.Sql.SqlConditionNot notCondition, IExpression operand, EvdeFen.Sql.SqlJoin join, bool isForced) : base("NOT", operand) {
            this.isForced = isForced;
            this.Yc(notCondition);
            this.notCondition = notCondition;
            this.join = join;
        }

        public EvdeFen.Sql.SqlJoin CreateJoin() {
            return this.join;
        }

        public EvdeFen.Sql.SqlConditionNode GetCondition() {
            return notCondition;
        }

        /// <summary>
        /// The base runs first and the context is stored before the operand's cached value is
        /// handed to YS.
        /// </summary>
        public override void ah(IExecutionContext context) {
            base.ah(context);
            this.context = context;
            IExpression operand = this.i();
            if (operand != null) {
                this.YS(operand.GetCachedValue());
            }
        }

        protected override IValue jh(IValue value) {
            // A null operand gives TruthValue.f, so it never reaches the comparison.
            if (value.IsNull()) {
                return TruthValue.f;
            }
            // Any value not equal to TruthValue.O maps to TruthValue.O, and a value equal to it maps to TruthValue.u.
            if (value.CompareValue(TruthValue.O, context) != 0) {
                return TruthValue.O;
            }
            return TruthValue.u;
        }

        public override bool aU() {
            return true;
        }

        public override bool YT() {
            return base.YT() || isForced;
        }

        /// <summary>
        /// True whenever the condition was built with a join.
        /// </summary>
        public override bool Yp() {
            return join != null || base.Yp();
        }

        /// <summary>
        /// Gives the joined table's alias, or null when there is no join or the join has no table.
        /// </summary>
        public override string aN() {
            if (this.join != null) {
                if (this.join.GetTable() != null) {
                    return this.join.GetTable().GetAlias();
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Routes to the same mapping as jh, so both paths negate in the same way.
        /// </summary>
        protected override IValue jZ(IValue value) {
            return this.jh(value);
        }
    }
}
