/*
 * Passes each non-null value only the first time it is seen, and returns the null constant for
 * nulls and repeats. Seen values are kept in a separate map for each argument-list instance id,
 * and ah clears every map after the base call.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
	internal class DistinctColumnFilter : UnaryExpressionBase {
        /// <summary>
        /// Maps an argument-list instance id to the values already returned for it.
        /// </summary>
        private IndexMap<int, IndexMap<object, object>> seenByArguments = (new IndexMap<int, IndexMap<object, object>>());
        private static IValue skipValue = ConstantValue.Null;
        private static IArgumentList noArguments = new ArgumentList(0);
        public DistinctColumnFilter(SqlFormulaColumn sc, IExpression parent) : base("DISTINCT", parent) {
            this.Yc(sc);
        }
        public override void x(ISqlNode left, ISqlNode right) {
            // Throws when the right operand is a ConditionOperand whose Sw() text StringHelper.J
            // matches to "*".
            if (right != null && right is ConditionOperand && StringHelper.J(((ConditionOperand)right).Sw(), "*")) {
                throw new System.Exception("Incorrect syntax near '*': " + this.YQ());
            }
            base.x(left, right);
        }
        public override void ah(IExecutionContext context) {
            base.ah(context);
            foreach (var m in seenByArguments.Values) {
                m.Clear();
            }
        }
        public override void YY(int depth) {
            if (this.Yl() != null) {
                this.Yl().SetFrameEnd(depth);
            }
        }
        protected override IValue jh(IValue value) {
            if (value == null || value.IsNull()) {
                return skipValue;
            }
            // In a windowed aggregate the aggregate context's argument list keys the map, so each
            // context keeps its own seen values; otherwise the shared empty list gives one map for
            // all values. For example, values 5, 5, 7 in one context return 5, the null constant,
            // then 7.
            IArgumentList args = this.Yl() != null && this.Yl().InnerIsWindowed() ? ((IAggregateContext)this.Yl()).GetContext() : noArguments;
            if (!seenByArguments.ContainsKey(args.GetInstanceId())) {
                seenByArguments.v(args.GetInstanceId(), (new IndexMap<Object, Object>()));
            }
            IndexMap<object, object> seen = seenByArguments.i(args.GetInstanceId());
            if (seen.ContainsKey(value.GetValue())) {
                return skipValue;
            }
            else {
                seen.v(value.GetValue(), skipValue);
            }
            return value;
        }
        protected override IValue jZ(IValue value) {
            return value;
        }
    }
}
