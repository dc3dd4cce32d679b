/*
 * Indexes ColumnNodeWrapper nodes by a lowercased "tableAlias->alias" key; for example, table
 * alias T1 and alias Name give "t1->name", and a null table alias gives "->name".
 */
using System;
namespace SapHana.Metadata
{
	internal class NodeLookup : IndexMap<string, ColumnNodeWrapper>
	{
		private static string BuildKey(IExpression expression)
		{
			return (expression.GetTableAlias() + "->" + expression.GetAlias()).ToLower();
		}
		public ColumnNodeWrapper FindNode(IExpression expression)
		{
			if (expression == null)
			{
				return null;
			}
			string key = NodeLookup.BuildKey(expression);
			return this.i(key);
		}
		public void AddNode(ColumnNodeWrapper node)
		{
			if (node == null)
			{
				return;
			}
			string key = NodeLookup.BuildKey(node);
			this.v(key, node);
		}
	}
}
