using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The subquery operand of IN (SELECT ...). u() runs the subquery with the function the node was
	/// made with and keeps its rows until O(); J gives those rows as SQL values and i the IN text
	/// that sends the subquery itself, both none in restricted mode. Its value is the KQ of the
	/// rows' first values; evaluating runs the subquery once if u() has not.
	/// </summary>
	internal class SubqueryOperand : ValueFunction, ISqlNode
	{
		private readonly SqlSubQueryExpression query;
		private readonly Func<SqlQueryStatement, ItemList3<IValue[]>> run;
		private ItemList3<IValue[]> rows;
		private IExecutionContext context;

		public SubqueryOperand(SqlSubQueryExpression query, IExpression parent, Func<SqlQueryStatement, ItemList3<IValue[]>> run) : base("SELECT", parent)
		{
			this.query = query;
			this.run = run;
		}

		public void u()
		{
			this.rows = this.run(this.query.GetQuery());
		}

		public void O()
		{
			this.rows = null;
		}

		public ItemList3<ItemList3<SqlExpression>> J(bool restricted)
		{
			if (restricted || this.rows == null)
			{
				return null;
			}
			ItemList3<ItemList3<SqlExpression>> result = new ItemList3<ItemList3<SqlExpression>>();
			foreach (IValue[] row in this.rows)
			{
				ItemList3<SqlExpression> values = new ItemList3<SqlExpression>();
				foreach (IValue value in row)
				{
					values.Add(new SqlValueExpression(new SqlValue(value.GetTypeCode(), value.GetValue(), null)));
				}
				result.Add(values);
			}
			return result;
		}

		public string i(bool restricted)
		{
			if (restricted)
			{
				return null;
			}
			return "IN (" + SqlBuilder.CreateBuilder().BuildExpr(this.query) + ")";
		}

		public override void Attach(IExecutionContext context)
		{
			this.context = context;
		}

		protected override IValue ComputeFromArgs(IArgumentList tuple)
		{
			if (this.rows == null)
			{
				this.u();
			}
			ItemList3<IValue> values = new ItemList3<IValue>();
			foreach (IValue[] row in this.rows)
			{
				values.Add(row[0]);
			}
			return new SubqueryListValue(values, this.context);
		}

		public override IValue EvaluateWithArgs(IArgumentList tuple)
		{
			return this.EvaluateOrCached(tuple);
		}

		public override bool IsConstant()
		{
			return false;
		}

		public override ItemList3<ISqlNode> GetChildren()
		{
			return null;
		}

		/// <summary>A subquery has no operand nodes to replace.</summary>
		public override void UnifyWith(ISqlNode oldNode, ISqlNode newNode)
		{
		}

		protected override ColumnInfo CreateColumnInfo(int ordinal, int jdbcType)
		{
			return this.CreateMetaInfo(ordinal);
		}
	}
}
