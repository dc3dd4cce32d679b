/*
 * Provides the base classes for SQL expression nodes and window functions, plus an argument list
 * that carries a start and end index. WindowFunction stores one argument, picked by index through
 * SetArgument, and Compute either returns that argument directly or passes it to the subclass
 * Evaluate. Its type, size, scale and precision come from the given ColumnInfo unless it is absent
 * or defaults are requested, in which case DefaultSizes is used. ExpressionBase keeps a name, an
 * inner expression, a subscriber list, a lazily built ColumnInfo and an optional cached value; its
 * Inner* predicates forward to the inner expression. ArgumentList flattens nested argument lists
 * as items are added and can shift its start index by a scrambled amount.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    /// <summary>
    /// function を処理する為の抽象親クラス.
    /// </summary>
    internal abstract class WindowFunction
    {
        /// <summary>
        /// Called only through Compute, which has already ruled out a null current value; argument
        /// is the node stored by SetArgument.
        /// </summary>
        public abstract IValue Evaluate(ArgumentNode argument, IValue current, ItemList3<IValue> values, int position, bool flag, int count);

        /// <summary>
        /// Always throws, so a subclass call to it never returns normally; the message embeds
        /// concreteName.
        /// </summary>
        protected static void RequireOrderBy(string concreteName) {
            // ORDER BY required
            throw new Exception("ORDER BY is mandated in the OVER clause for the function " + concreteName + ".");
        }
        /// <summary>
        /// Empty hook for subclasses that read up to three parameter expressions.
        /// </summary>
        public virtual void Initialize(string function,
            IExpression param_info0, IExpression param_info1, IExpression param_info2)
        {
            // DO NOTHING !
        }
        /// <summary>
        /// May be null; the type and size getters then fall back to -99 or DefaultSizes.
        /// </summary>
        private EvdeFen.Sql.ColumnInfo columnInfo;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected WindowFunction(ColumnInfo expose_type, IExecutionContext entry)
        {
            this.columnInfo = expose_type;
            this.context = entry;
        }
        private IExecutionContext context;
        protected IExecutionContext GetContext()
        {
            return this.context;
        }
        /// <summary>
        /// By default the node itself is the value, since ArgumentNode is used here as an IValue.
        /// </summary>
        public virtual IValue ResolveValue(ArgumentNode argument)
        {
            return argument;
        }
        private ArgumentNode argument;
        private int argumentIndex;
        /// <summary>
        /// Must run before Compute or EvaluateArgument; the index is kept so EvaluateArgument can
        /// read the same position from a later tuple.
        /// </summary>
        public void SetArgument(IArgumentList tuple, int index, bool useDefaults)
        {
            this.argumentIndex = index;
            this.argument = this.GetArgument(tuple, index, useDefaults);
        }
        /// <summary>
        /// An index past the end yields a new CopyableValue(null) rather than an error, so with
        /// Count 2 and index 2 the result is that placeholder node. useDefaults is not used in this
        /// base version.
        /// </summary>
        public virtual ArgumentNode GetArgument(IArgumentList tuple, int index, bool useDefaults)
        {
            if (tuple.Count > index)
                return (ArgumentNode)tuple.Mr(index);

            ArgumentNode node = new CopyableValue(null);
            return node;
        }
        /// <summary>
        /// 関数を求める
        /// </summary>
        public IValue Compute(IValue current, ItemList3<IValue> values, int position, bool flag, int count)
        {
            // A null or SQL-null current value short-circuits to the stored argument, so Evaluate
            // never sees it; if SetArgument was not called, this returns null.
            if (current == null || current.IsNull())
                return argument;

            return Evaluate(argument, current, values, position, flag, count);
        }
        public IValue EvaluateArgument(IArgumentList tuple)
        {
            // Uses the index saved by SetArgument but reads it from the tuple given here, and
            // unlike GetArgument has no out-of-range fallback.
            ArgumentNode node = (ArgumentNode)tuple.Mr(argumentIndex);
            return ResolveValue(node);
        }
        /// <summary>
        /// 実引数の型を調べるときに使用します
        /// </summary>
        /// <returns></returns>
        public virtual int GetDataType()
        {
            // -99 marks an unknown type; CreateMetaInfo in ExpressionBase passes the same value.
            if (columnInfo != null)
                return columnInfo.GetDataType();
            return -99;
        }
        public virtual int GetColumnSize(int dataType, bool useDefaults)
        {
            // useDefaults true forces DefaultSizes even when column info exists.
            if (columnInfo != null && !useDefaults) return columnInfo.GetColumnSize();
            return DefaultSizes.P(dataType);
        }
        public virtual int GetScale(int dataType, bool useDefaults)
        {
            // Same fallback rule as GetColumnSize.
            if (columnInfo != null && !useDefaults) return columnInfo.GetScale();
            return DefaultSizes.W(dataType);
        }
        public virtual int GetPrecision(int dataType, int size, bool useDefaults)
        {
            // The size argument is used only for the DefaultSizes path.
            if (columnInfo != null && !useDefaults)
                return columnInfo.GetPrecision();
            return DefaultSizes.D(dataType, size);
        }
        /// <summary>
        /// Subclasses return true when their result depends on row order.
        /// </summary>
        public virtual bool IsOrderSensitive()
        {
            return false;
        }
    }
    /// <summary>
    /// 関数を処理する<br/>
    /// 具体的な処理は子クラスに委ねる.
    /// </summary>
    internal abstract class ValueFunction : ExpressionBase, ISqlNode
    {
        protected ValueFunction(string name, IExpression inner)
            : base(name, inner)
        {
        }
        /// <summary>
        /// Routes evaluation to the subclass ComputeFromArgs, so ValueFunction subclasses implement
        /// only that method.
        /// </summary>
        protected override IValue Evaluate(IArgumentList tuple)
        {
            return ComputeFromArgs(tuple);
        }
        protected abstract IValue ComputeFromArgs(IArgumentList tuple);
        public override string GetDisplayName()
        {
            // A null display name becomes "" in CreateMetaInfo.
            return null;
        }

        public override int GetMaxLength()
        {
            return int.MaxValue;
        }

        public override int GetMaxOccurrences()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Wraps this node alone in a one-element array.
        /// </summary>
        public override IExpression[] GetSelfAsArray()
        {
            return new IExpression[] { this };
        }
    }

    internal abstract class ExpressionBase : ScalarValue, IExpression, IColumnSource
    {
        protected abstract EvdeFen.Sql.ColumnInfo CreateColumnInfo(int ordinal, int jdbc_type);
        protected abstract IValue Evaluate(IArgumentList tuple);
        public abstract void UnifyWith(ISqlNode first, ISqlNode second);
        public abstract ItemList3<ISqlNode> GetChildren();
        public abstract bool IsConstant();
        public abstract string GetDisplayName();
        public abstract void Attach(IExecutionContext context);
        public abstract IValue EvaluateWithArgs(IArgumentList tuple);
        public abstract IExpression[] GetSelfAsArray();
        public abstract int GetMaxLength();
        public abstract int GetMaxOccurrences();

        /// <summary>
        /// Holds owners registered by AddSubscriber; the same owner can be added more than once.
        /// </summary>
        private ItemList3<object> subscribers = new ItemList3<object>();

        #region ##### Constructors #####

        /// <summary>
        /// Passes null to the ScalarValue base, so the node starts with no value of its own.
        /// </summary>
        protected ExpressionBase(string name, IExpression inner)
            : base(null)
        {
            this.inner = inner;
            this.name = name;
        }
        #endregion

        /// <summary>
        /// 返り値 : 比較を行うメソッド
        /// </summary>
        /// <param name="first">比較対象１</param>
        /// <param name="second">比較対象２</param>
        public static bool AreEquivalent(IExpression first, IExpression second, IExecutionContext context)
        {
            // Compares only the child lists, not names; IsEquivalentTo adds the name check.
            ItemList3<ISqlNode> firstChildren = first.GetChildren();
            ItemList3<ISqlNode> secondChildren = second.GetChildren();
            // Exactly one null list means the shapes differ.
            if ((firstChildren == null) ^ (secondChildren == null))
            {
                // 片方だけが null の場合
                return false;
            }
            if ((firstChildren == null) && (secondChildren == null))
            {
                // 両方共 null の場合
                return true;
            }
            // Lists whose Sl() differs cannot match element by element.
            if (firstChildren.Sl() != secondChildren.Sl())
            {
                // 個数が違う場合
                return false;
            }

            // Children are compared pairwise by position, so the same children in another order
            // are not equivalent.
            for (int i = 0; i < firstChildren.Sl(); i++)
            {
                ISqlNode ik = firstChildren.Mr(i);
                ISqlNode jk = secondChildren.Mr(i);
                if (!ik.IsEquivalentTo(jk, context))
                {
                    // 違うものがあった場合
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds descriptor metadata with empty table name and alias and type -99; the display
        /// name is used for both column name and label.
        /// </summary>
        protected EvdeFen.Sql.ColumnInfo CreateMetaInfo(int ordinal)
        {
            string displayName = GetDisplayName();
            if (displayName == null)
            {
                displayName = "";
            }
            // The remaining flags and nulls are fixed values passed to MetaInfo for every
            // expression.
            return new EvdeFen.Sql.MetaInfo(ordinal, "", "", displayName, displayName, GetName(), GetAlias(), -99, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }

        private EvdeFen.Sql.ColumnInfo columnInfo;
        /// <summary>
        /// 返り値 : カラム情報を取得する
        /// </summary>
        public EvdeFen.Sql.ColumnInfo GetColumnInfo(int ordinal, int jdbcType)
        {
            // Only the first call's ordinal and jdbcType shape the cached info; later calls reuse
            // it even when jdbcType differs.
            if (this.columnInfo == null)
            {
                // 実体のプロパティを参照しようとした場合はキャッシュを見る。
                // 初回のみ、本関数を継承した派生クラスでキャッシュを作る。
                this.columnInfo = CreateColumnInfo(ordinal, jdbcType);
            }
            // Returns a fresh MetaInfo with the current ordinal each time, copying names from the
            // cached info, so callers do not share one instance.
            return EvdeFen.Sql.MetaInfo.CreateFrom(ordinal, this.columnInfo.GetTableName(), this.columnInfo.GetTableAlias(), this.columnInfo.GetColumnName(), this.columnInfo.GetColumnAlias(), this.columnInfo);
        }
        private string name;
        public string GetName()
        {
            return name;
        }
        private IExpression inner;
        public IExpression GetInner()
        {
            return this.inner;
        }
        /// <summary>
        /// このノードが属するノードを指定する
        /// </summary>
        public void AddSubscriber(object owner)
        {
            subscribers.Add(owner);
        }

        /// <summary>
        /// このノードが属するノードを取り除く
        /// </summary>
        public void RemoveSubscriber(object owner)
        {
            // Removes one registration per call when an owner was added repeatedly.
            subscribers.Remove(owner);
        }

        /// <summary>
        /// このノードが引数オブジェクトに属しているか
        /// </summary>
        public bool HasSubscriber(object owner)
        {
            // A null owner never matches, even if null was added to the list.
            if (owner == null)
            {
                return false;
            }
            using (CollectionEnumerator<object> it = subscribers.i())
            {
                while (it.MoveNext())
                {
                    object current = it.Current;
                    // The == on object compares references, so an equal but distinct owner does
                    // not match.
                    if (owner == current)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// このノードが、引数の中のオブジェクトに属しているか
        /// </summary>
        public bool HasAnySubscriber(ItemList3<object> owners)
        {
            if (owners == null)
            {
                return false;
            }
            // Returns true at the first owner in the list that is subscribed, and false for an
            // empty list.
            using (CollectionEnumerator<object> it = owners.i())
            {
                while (it.MoveNext())
                {
                    object current = it.Current;
                    if (HasSubscriber(current))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 項目間の等値を求める
        /// </summary>
        public bool IsEquivalentTo(IExpression other, IExecutionContext context)
        {
            // Names must pass StringUtil.SD before children are compared.
            if (!StringUtil.SD(GetName(), other.GetName()))
            {
                return false;
            }
            return AreEquivalent(this, other, context);
        }

        /// <summary>
        /// When non-null, EvaluateOrCached returns it and skips evaluation.
        /// </summary>
        private IValue cachedValue;
        public void SetCachedValue(IValue value)
        {
            this.cachedValue = value;
        }
        public IValue GetCachedValue()
        {
            return this.cachedValue;
        }
        /// <summary>
        /// Always false in this base class; subclasses cannot override these two because they are
        /// not virtual.
        /// </summary>
        public bool CanBeNull()
        {
            return false;
        }
        public bool IsCached()
        {
            return false;
        }
        public IValue EvaluateOrCached(IArgumentList tuple)
        {
            // 返り値をキャッシュから参照。nullの場合は評価して返す
            if (cachedValue != null)
            {
                return cachedValue;
            }
            else
            {
                return Evaluate(tuple);
            }
        }

        /// <summary>
        /// Frame bounds are ignored unless a subclass overrides these hooks.
        /// </summary>
        public virtual void SetFrameStart(int start)
        {
            // DO NOTHING !
        }
        public virtual void SetFrameEnd(int end)
        {
            // DO NOTHING !
        }
        /// <summary>
        /// The alias defaults to the name.
        /// </summary>
        public virtual string GetAlias()
        {
            return GetName();
        }
        public virtual bool InnerIsNullable()
        {
            // An expression without an inner node reports false for every Inner* predicate below.
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsNullable();
        }
        public virtual bool InnerIsDeterministic()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsDeterministic();
        }
        public virtual bool InnerIsAggregate()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsAggregate();
        }
        public virtual bool InnerIsWindowed()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsWindowed();
        }

        public virtual bool InnerIsOrdered()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsOrdered();
        }
        public virtual bool InnerIsDistinct()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsDistinct();
        }
        public virtual bool InnerIsConstant()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsConstant();
        }

        public virtual bool InnerIsStar()
        {
            if (GetInner() == null)
            {
                return false;
            }

            return GetInner().InnerIsStar();
        }
        /// <summary>
        /// No traversal happens here; subclasses that have children must visit them themselves.
        /// </summary>
        public virtual void Visit(ISqlVisitor visitor)
        {
            // DO NOTHING
        }

        public virtual void Reset()
        {
            // DO NOTHING
        }
    }

    internal class ArgumentList : ItemList3<IValue>, IArgumentList
    {
        /// <summary>
        /// A new list starts with an empty range at index, for example start 3 and end 3.
        /// </summary>
        public ArgumentList(int index)
        {
            this.startIndex = index;
            this.endIndex = index;
        }

        /// <summary>
        /// The copy flattens nested lists through AddFlattened and keeps the source's start and end
        /// indexes.
        /// </summary>
        protected ArgumentList(IArgumentList source)
            : base()
        {
            foreach (IValue item in source)
            {
                this.AddFlattened(item);
            }
            this.startIndex = source.GetStartIndex();
            this.endIndex = source.GetEndIndex();
        }

        private int startIndex;
        public int GetStartIndex()
        {
            return this.startIndex;
        }

        private int endIndex;
        public int GetEndIndex()
        {
            return this.endIndex;
        }

        public void SetEndIndex(int index)
        {
            this.endIndex = index;
        }

        protected virtual ArgumentList CloneList()
        {
            return new ArgumentList(this);
        }

        public IArgumentList Clone()
        {
            return this.CloneList();
        }

        /// <summary>
        /// Expands only one level: items of a nested list go through Add, so a list inside that
        /// list is kept as one item.
        /// </summary>
        public virtual void AddFlattened(IValue value)
        {
            if (value is IArgumentList)
            {
                IArgumentList list = (IArgumentList)value;
                foreach (IValue item in list)
                {
                    this.Add(item);
                }
                return;
            }
            Add(value);
        }

        /// <summary>
        /// Inserts at position zero through i(0, value).
        /// </summary>
        public void Prepend(IValue value)
        {
            i(0, value);
        }

        public override int GetHashCode()
        {
            // Mixes each item's hash in list order, treating nulls as 0; an empty list hashes to
            // 1, and one item with hash 5 gives 31 + 5 = 36.
            int hash = 1;
            using (CollectionEnumerator<IValue> gt = this.i())
            {
                while (gt.MoveNext())
                {
                    IValue item = gt.Current;
                    hash = 31 * hash + ((item == null) ? 0 : item.GetHashCode());
                }
            }
            return hash;
        }

        /// <summary>
        /// Values at or above the modulus are returned as is; others are squared mod the modulus,
        /// and values above half the modulus are mirrored as modulus minus that square.
        /// </summary>
        private long Scramble(long value)
        {
            if (value >= modulus)
            {
                return value;
            }

            long squared = (value * value) % modulus;
            if (value > modulus / 2L)
            {
                return modulus - squared;
            }

            return squared;
        }

        /// <summary>
        /// Appends the other list's flattened items, then shifts startIndex; for other start 0,
        /// Scramble(0) is 0 and Scramble(1000000) is 10^12 mod 4294967291 = 3567588488, narrowed to
        /// int before it is added.
        /// </summary>
        public void AddWithHash(IArgumentList other)
        {
            foreach (IValue item in other)
            {
                AddFlattened(item);
            }
            // endIndex is left unchanged here.
            startIndex += (int)Scramble(Scramble(other.GetStartIndex()) + 1000000L);
        }
        public object GetHashValue()
        {
            return GetHashCode();
        }
        /// <summary>
        /// Each instance takes the next value of the static counter when the field initializer
        /// runs, so ids follow creation order starting at 0.
        /// </summary>
        private int instanceId = instanceCounter++;
        public int GetInstanceId()
        {
            return instanceId;
        }

        /// <summary>
        /// オブジェクト毎に一意の値をセットする為の変数
        /// </summary>
        private static int instanceCounter = 0;
        /// <summary>
        /// Modulus used by Scramble.
        /// </summary>
        private static long modulus = 4294967291L;
    }
}
