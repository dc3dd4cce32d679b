using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Names the unaliased function columns of each select list c1, c2, ... (the work of
	/// ColumnAliasRewriter), so every output column has a name.
	/// </summary>
	internal sealed class FormulaAliasVisitor : SqlModifier
	{
		protected override bool Modify(SqlStatement statement)
		{
			SqlCollection<SqlColumn> before = statement.GetColumns();
			new ColumnAliasRewriter(null, null).Apply(statement, null);
			bool changed = !ReferenceEquals(before, statement.GetColumns());
			return base.Modify(statement) || changed;
		}
	}
}
