/*
 * Keeps a row value's operand nodes in order in items, which UnifyWith fills and edits. The
 * literal and constant checks, Attach and both evaluation paths each walk that list. Evaluation
 * builds one InListValue from the items' values in list order, so each position lines up with a
 * column of the row.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A row value operand, as (a, b) in (a, b) IN (SELECT ...): R() gives its SQL expressions, its
	/// operand nodes are added as UnifyWith(null, node) adds them, and its value is the InListValue of theirs.
	/// </summary>
	internal class RowValueOperand : ValueFunction, ISqlNode
	{
		private readonly SqlExpressionList expressions;
		private readonly ItemList3<ISqlNode> items = new ItemList3<ISqlNode>();

		public RowValueOperand(SqlExpressionList expressions, IExpression parent) : base("ROW", parent)
		{
			this.expressions = expressions;
		}

		public SqlExpression[] R()
		{
			return this.expressions.GetExprList();
		}

		/// <summary>
		/// An empty row counts as literal, since the loop has nothing to reject.
		/// </summary>
		public bool IsLiteral()
		{
			foreach (ISqlNode item in this.items)
			{
				if (!item.IsLiteral())
				{
					return false;
				}
			}
			return true;
		}

		public override bool IsConstant()
		{
			foreach (ISqlNode item in this.items)
			{
				if (!item.IsConstant())
				{
					return false;
				}
			}
			return true;
		}

		public override ItemList3<ISqlNode> GetChildren()
		{
			// Gives null rather than an empty list when no nodes have been added.
			return this.items.Count == 0 ? null : this.items;
		}

		public override void UnifyWith(ISqlNode oldNode, ISqlNode newNode)
		{
			if (oldNode == null)
			{
				this.items.Add(newNode);
				return;
			}
			// An oldNode that is not in the list leaves it unchanged. A null newNode removes the
			// entry, so every later position shifts down by one.
			int index = this.items.IndexOf(oldNode);
			if (index >= 0 && newNode == null)
			{
				this.items.RemoveAt(index);
			}
			else if (index >= 0)
			{
				this.items[index] = newNode;
			}
		}

		public override void Attach(IExecutionContext context)
		{
			foreach (ISqlNode item in this.items)
			{
				item.Attach(context);
			}
		}

		/// <summary>
		/// Differs from EvaluateWithArgs only in calling EvaluateOrCached on each item.
		/// </summary>
		protected override IValue ComputeFromArgs(IArgumentList tuple)
		{
			ItemList3<IValue> values = new ItemList3<IValue>();
			foreach (ISqlNode item in this.items)
			{
				values.Add(item.EvaluateOrCached(tuple));
			}
			return new InListValue(values);
		}

		public override IValue EvaluateWithArgs(IArgumentList tuple)
		{
			ItemList3<IValue> values = new ItemList3<IValue>();
			foreach (ISqlNode item in this.items)
			{
				values.Add(item.EvaluateWithArgs(tuple));
			}
			return new InListValue(values);
		}

		protected override ColumnInfo CreateColumnInfo(int ordinal, int jdbcType)
		{
			return this.CreateMetaInfo(ordinal);
		}
	}
}
