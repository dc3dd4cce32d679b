using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// An operand node of a condition or function: column, literal or expression. Yw and Yf mark
	/// the PARTITION BY and ORDER BY parts of a window; ordinary nodes are neither.
	/// YM marks an operand that local evaluation cannot see, so a condition on it is taken as met;
	/// ordinary nodes are not. Invalidate drops what a node settled when it was attached; nodes
	/// that settle nothing have nothing to drop.
	/// </summary>
	internal interface ISqlNode : IExpression
	{
		bool IsConstant();
		string GetDisplayName();
		ColumnInfo GetColumnInfo(int ordinal, int jdbcType);

		bool Yw()
		{
			return false;
		}

		bool Yf()
		{
			return false;
		}

		bool YM()
		{
			return false;
		}

		void Invalidate()
		{
		}
	}
}
