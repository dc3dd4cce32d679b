// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>Base of every expression node. Only value nodes evaluate without a row.</summary>
	internal abstract class SqlExpression
	{
		public virtual SqlValue Evaluate()
		{
			throw new System.NotSupportedException("SqlExpression.Evaluate: " + GetType().Name + " needs the SQL engine to evaluate.");
		}
	}
}
