/*
 * Swaps column leaves in expression trees for matching ColumnNodeWrapper nodes. Apply or
 * Initialize must run before Build, since they create the NodeLookup that ReplaceColumns reads.
 * Only Apply fills the lookup, registering and resolving each wrapper, while Initialize hands
 * every wrapper the arguments it evaluates with.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	internal class ConditionVisitor
	{
		private ItemList3<ColumnNodeWrapper> nodes;
		private NodeLookup lookup;
		public ConditionVisitor(ItemList3<ColumnNodeWrapper> nodes)
		{
			this.nodes = nodes;
		}
		/// <summary>
		/// Recurses through any node that has a child list. Only a node whose GetChildren is null
		/// is looked up by its table alias and alias, and a match replaces it in its GetInner
		/// parent.
		/// </summary>
		private void ReplaceColumns(IExpression expression)
		{
			if (expression.GetChildren() != null)
			{
				using (CollectionEnumerator<ISqlNode> enumerator = expression.GetChildren().i())
				{
					while (enumerator.MoveNext())
					{
						ISqlNode child = enumerator.Current;
						this.ReplaceColumns(child);
					}
				}
				return;
			}
			ISqlNode node = this.lookup.FindNode(expression);
			if ((node != null) && (expression.GetInner() != null) && (expression as ISqlNode) != null)
			{
				expression.GetInner().UnifyWith((ISqlNode)expression, node);
			}
		}
		public void Apply(IExecutionContext context)
		{
			if (this.lookup == null)
			{
				this.lookup = new NodeLookup();
			}
			using (CollectionEnumerator<ColumnNodeWrapper> enumerator = this.nodes.i())
			{
				while (enumerator.MoveNext())
				{
					ColumnNodeWrapper node = enumerator.Current;
					this.lookup.AddNode(node);
					node.Resolve(context);
				}
			}
		}
		public void Initialize(IArgumentList arguments)
		{
			if (this.lookup == null)
			{
				this.lookup = new NodeLookup();
			}
			using (CollectionEnumerator<ColumnNodeWrapper> enumerator = this.nodes.i())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.SetContext(arguments);
				}
			}
		}
		public ItemList3<ColumnNodeWrapper> GetNodes()
		{
			return this.nodes;
		}
		public void Build(ItemList3<IExpression> expressions)
		{
			for (int i = 0; i < expressions.Sl(); i++)
			{
				IExpression expression = expressions.Mr(i);
				this.ReplaceColumns(expression);
			}
		}
	}
}
