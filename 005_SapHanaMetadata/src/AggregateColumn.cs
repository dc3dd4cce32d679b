/*
 * Represents one aggregate or window function call inside a SQL expression tree and gets its value
 * through a WindowFunction. Arguments arrive through UnifyWith: the first node becomes the main
 * argument, with a '*' turned into the literal 1, and every later node goes to an extra-argument
 * list. Attach must run once the main argument is set, because it attaches each argument and then
 * builds the WindowFunction from the function name. Evaluate, EvaluateWithArgs, BindContext,
 * RegisterSource and CreateColumnInfo all call into that WindowFunction, so none of them may run
 * before Attach.
 */
using System;

using EvdeFen.Sql;

namespace SapHana.Metadata
{
  internal class AggregateColumn : ExpressionBase, IAggregateContext, ISqlNode, IExpression, IColumnSource, IValue
  {
    /// <summary>
    /// Null until Attach picks it from the function name; every evaluation and metadata path
    /// dereferences it.
    /// </summary>
    private WindowFunction aggregator;
    /// <summary>
    /// Supplies the alias returned by GetAlias, and its column name becomes this node's name, which
    /// CreateAggregator tests.
    /// </summary>
    private SqlFormulaColumn formulaColumn;
    private ISqlNode argument;
    /// <summary>
    /// Holds the arguments after the first. It is null rather than empty when there are none, and
    /// ReplaceExtraArgument sets it back to null when the last one goes.
    /// </summary>
    private ItemList3<ISqlNode> extraArguments;
    /// <summary>
    /// frameStart and frameEnd are written by SetFrameStart and SetFrameEnd and returned by
    /// GetMaxLength and GetMaxOccurrences. The frame bounds passed to Compute come from
    /// GetFrameStart and GetFrameEnd, not from these fields.
    /// </summary>
    private int frameStart;
    private int frameEnd;
    /// <summary>
    /// Filled by the first CreateColumnInfo call and returned unchanged after that.
    /// </summary>
    private ColumnInfo columnInfo;
    private bool isStarArgument;
    /// <summary>
    /// The argument list last passed to BindContext; GetContext returns null until BindContext has
    /// been called.
    /// </summary>
    private IArgumentList context;
    /// <summary>
    /// When false, Evaluate calls Compute without evaluating any argument.
    /// </summary>
    private bool aggregationEnabled;
    /// <summary>
    /// Static, so one value is shared by all instances; it only feeds the generated alias of a '*'
    /// argument.
    /// </summary>
    private static int starCounter = 1;

    public AggregateColumn(SqlFormulaColumn column, IExpression parent) : base(column.GetColumnName(), parent)
    {
      this.formulaColumn = column;
      this.AddSubscriber(column);
      this.EnableAggregation();
    }

    protected void EnableAggregation()
    {
      this.aggregationEnabled = true;
    }

    protected void DisableAggregation()
    {
      this.aggregationEnabled = false;
    }

    /// <summary>
    /// Hands the function name, the main argument and the partition and order expressions to the
    /// aggregator, so it needs Attach first.
    /// </summary>
    protected void RegisterSource(IExpression partition, IExpression order)
    {
      this.aggregator.Initialize(this.GetName(), this.argument, partition, order);
    }

    public void BindContext(IArgumentList arguments, int index, bool flag)
    {
      this.aggregator.SetArgument(arguments, index, flag);
      this.context = arguments;
    }

    protected virtual IValue ResolveValue(IArgumentList arguments)
    {
      // For a '*' argument the literal node is not evaluated; each row contributes
      // ConstantValue.One instead.
      if (!this.isStarArgument)
        return argument.EvaluateOrCached(arguments);
      return ConstantValue.One;
    }

    /// <summary>
    /// The three frame hooks default to start 0, a non-exclusive frame and end -1, which Evaluate
    /// forwards to Compute; subclasses override them.
    /// </summary>
    protected virtual int GetFrameStart()
    {
      return 0;
    }

    protected virtual bool IsFrameExclusive()
    {
      return false;
    }

    protected virtual int GetFrameEnd()
    {
      return -1;
    }

    protected virtual ItemList3<IValue> ResolveChildValues(IArgumentList arguments)
    {
      // Returns null when there are no extra arguments, otherwise one value per extra node in list
      // order.
      ItemList3<IValue> values = null;
      if (this.extraArguments != null)
      {
        values = new ItemList3<IValue>();
        using (CollectionEnumerator<ISqlNode> enumerator = this.extraArguments.i())
        {
          while (enumerator.MoveNext())
          {
            ISqlNode node = enumerator.Current;
            values.Add(node.EvaluateOrCached(arguments));
          }
        }
      }
      return values;
    }

    protected virtual WindowFunction CreateAggregator(ISqlNode node, IExecutionContext executionContext)
    {
      ColumnInfo info = node.GetColumnInfo(-1, 0);
      // Names are tested in this order and the first passing check decides. Only the first two
      // checks come before the '*' test, so a star argument with any other name throws, with the
      // name uppercased in the message.
      if (StringHelper.J(this.GetName(), su.M))
        return new RowCountAggregator(executionContext);
      if (StringHelper.J(this.GetName(), su.E))
        return new LongCountAggregator(executionContext);
      if (this.isStarArgument)
        throw new Exception("Aggregate function " + this.GetName().ToUpper() + " cannot contain '*' argument");
      if (StringHelper.J(this.GetName(), su.h))
        return new CountAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.x))
        return new SumAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.O))
        return new AverageAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.u))
        return new MinAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.B))
        return new MaxAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.L))
        return new MedianAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.K))
        return new StringConcatAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.y))
        return new FirstValueAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.d))
        return new LagFunction(info, executionContext);
      if (StringHelper.J(this.GetName(), su.A))
        return new NtileFunction(info, executionContext);
      if (StringHelper.J(this.GetName(), su.g))
        return new RankAggregator(info, executionContext, false);
      if (StringHelper.J(this.GetName(), su.C))
        return new RankAggregator(info, executionContext, true);
      if (StringHelper.J(this.GetName(), su.N))
        return new PercentRankAggregator(info, executionContext);
      if (StringHelper.J(this.GetName(), su.T))
        return new RowNumberFunction(info, executionContext);
      if (StringHelper.J(this.GetName(), su.s))
        return new CumulativeDistributionAggregator(info, executionContext);
      // A name that passes none of the checks falls back to DefaultLastValueAggregator.
      return new DefaultLastValueAggregator(info, executionContext);
    }

    protected bool IsAggregatorReady()
    {
      return this.aggregator.IsOrderSensitive();
    }

    public override void Attach(IExecutionContext executionContext)
    {
      // The main argument is dereferenced without a null check, so UnifyWith must have set it
      // before Attach.
      Contract.e(this.argument != null);
            argument.Attach(executionContext);
      if (this.extraArguments != null)
      {
        using (CollectionEnumerator<ISqlNode> enumerator = this.extraArguments.i())
        {
          while (enumerator.MoveNext())
                        enumerator.Current.Attach(executionContext);
        }
      }
      // The aggregator is built only after the main argument and all extra arguments are attached.
      this.aggregator = this.CreateAggregator(this.argument, executionContext);
    }

    protected override IValue Evaluate(IArgumentList arguments)
    {
      // With aggregation disabled, both argument evaluations are skipped and Compute gets nulls,
      // frame start 0, false and -1.
      if (!this.aggregationEnabled)
        return this.aggregator.Compute(null, null, 0, false, -1);
      // Extra argument values are resolved before the main value, and both are passed with the
      // current frame bounds.
      ItemList3<IValue> childValues = this.ResolveChildValues(arguments);
      IValue value = this.ResolveValue(arguments);
      return this.aggregator.Compute(value, childValues, this.GetFrameStart(), this.IsFrameExclusive(), this.GetFrameEnd());
    }

    public override IValue EvaluateWithArgs(IArgumentList arguments)
    {
      // The result of each extra argument is discarded; the returned value comes only from the
      // aggregator.
      if (this.extraArguments != null)
      {
        using (CollectionEnumerator<ISqlNode> enumerator = this.extraArguments.i())
        {
          while (enumerator.MoveNext())
                        enumerator.Current.EvaluateWithArgs(arguments);
        }
      }
      return this.aggregator.EvaluateArgument(arguments);
    }

    /// <summary>
    /// A '*' column (a ConditionOperand whose Sw() is "*") marks the call as a star call and is replaced by the
    /// constant 1. With no alias, it is named after the function plus starCounter, e.g. COUNT_1.
    /// </summary>
    private void AssignArgument(ISqlNode node)
    {
      if (node != null && node as ConditionOperand != null)
      {
        ConditionOperand column = (ConditionOperand) (object) node;
        if (StringHelper.J(column.Sw(), "*"))
        {
          this.isStarArgument = true;
          string alias = column.GetAlias();
          if (StringHelper.L(alias))
            alias = this.GetName() + "_" + AggregateColumn.starCounter;
          node = new LiteralOperand(new SqlValueExpression(SqlValueType.NUMBER, "1"), this, alias);
        }
      }
      // Non-star nodes, including null, are stored as given.
      this.argument = node;
    }

    private void AddExtraArgument(ISqlNode node)
    {
      if (this.extraArguments == null)
        this.extraArguments = new ItemList3<ISqlNode>();
      this.extraArguments.Add(node);
    }

    private void ReplaceExtraArgument(ISqlNode oldNode, ISqlNode newNode)
    {
      if (this.extraArguments == null)
        return;
      // Nodes are compared by reference and the scan stops at the first match. A null newNode
      // takes the K branch; any other newNode goes through q at the same index.
      for (int index = 0; index < this.extraArguments.Sl(); ++index)
      {
        ISqlNode current = this.extraArguments.Mr(index);
        if (oldNode == current)
        {
          if (newNode == null)
          {
            this.extraArguments.K(index);
            break;
          }
          this.extraArguments.q(index, newNode);
          break;
        }
      }
      // When Sl() then reports 0, the list goes back to null, which is the no-extras state the
      // other methods test for.
      if (this.extraArguments.Sl() != 0)
        return;
      this.extraArguments = null;
    }

    protected ItemList3<ISqlNode> GetChildren2()
    {
      return this.extraArguments;
    }

    public override void UnifyWith(ISqlNode oldNode, ISqlNode newNode)
    {
      // Once a '*' argument is set, later unification is ignored unless this object is a dd.
      if (this.isStarArgument && !(this is dd))
        return;
      // A null oldNode means an addition: the first node fills the main argument and every later
      // one is appended to the extras.
      if (oldNode == null)
      {
        if (this.argument == null)
          this.AssignArgument(newNode);
        else
          this.AddExtraArgument(newNode);
      }
      else
      {
        // Otherwise the main argument is replaced if it is the old node by reference; any other
        // old node is looked up among the extras.
        if (oldNode == this.argument)
        {
          this.AssignArgument(newNode);
        }
        else
        {
          this.ReplaceExtraArgument(oldNode, newNode);
        }
      }
    }

    public override ItemList3<ISqlNode> GetChildren()
    {
      // Returns null until a main argument exists; after that it returns a new list with the main
      // argument first, followed by the extras.
      if (this.argument == null)
        return null;
      ItemList3<ISqlNode> children = new ItemList3<ISqlNode>();
      children.Add(this.argument);
      if (this.extraArguments != null)
        children.v(this.extraArguments);
      return children;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public override bool IsConstant()
    {
      return this.argument != null && this.argument.IsConstant();
    }

    public override bool InnerIsNullable()
    {
      return false;
    }

    public override bool InnerIsWindowed()
    {
      return true;
    }

    public override string GetDisplayName()
    {
      // Requires the main argument to be set.
      return this.argument.GetDisplayName();
    }

    public bool UsesCountAggregator()
    {
      // Returns false before Attach because the aggregator is still null. Unlike IsCount, this
      // checks the aggregator's type rather than the name.
      if (this.aggregator != null)
        return this.aggregator is CountAggregator;
      return false;
    }

    public bool IsCount()
    {
      return StringHelper.J(this.GetName(), "COUNT");
    }

    public override string GetAlias()
    {
      // The formula column's own alias wins; AuthModeChecker.v is used only when StringHelper.L is
      // true for that alias.
      string alias = this.formulaColumn.GetAlias();
      if (!StringHelper.L(alias))
        return alias;
      return AuthModeChecker.v(this.formulaColumn);
    }

    public override int GetMaxLength()
    {
      return this.frameStart;
    }

    public override void SetFrameStart(int value)
    {
      this.frameStart = value;
    }

    public override int GetMaxOccurrences()
    {
      return this.frameEnd;
    }

    public override void SetFrameEnd(int value)
    {
      this.frameEnd = value;
    }

    public override IExpression[] GetSelfAsArray()
    {
      return new IExpression[1]{ this };
    }

    protected override ColumnInfo CreateColumnInfo(int ordinal, int flags)
    {
      // After the first call the cached info is returned, so later ordinal values are ignored, and
      // flags is never read.
      if (this.columnInfo != null)
        return this.columnInfo;
      // Type, size, scale and precision are asked of the aggregator in that order, with precision
      // depending on the size; this needs Attach to have run.
      int dataType = this.aggregator.GetDataType();
      int columnSize = this.aggregator.GetColumnSize(dataType, true);
      int scale = this.aggregator.GetScale(dataType, true);
      int precision = this.aggregator.GetPrecision(dataType, columnSize, true);
      this.columnInfo = new MetaInfo(ordinal, "", "", "", "", this.GetName(), this.GetAlias(), dataType, 0, columnSize, precision, scale, false, false, false, true, true, false, false, null, null, null);
      return this.columnInfo;
    }

    public IArgumentList GetContext()
    {
      return this.context;
    }
  }
}
