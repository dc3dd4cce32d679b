using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Finds what a select column of a statement is: a column of one of the statement's tables
	/// (from the connection's metadata), or a literal of a known type; anything else is reported
	/// to the mapper as unknown.
	/// </summary>
	internal class ColumnResolver
	{
		private readonly ConnectionWrapper connection;
		private readonly SqlStatement statement;

		public ColumnResolver(ConnectionWrapper connection, SqlStatement statement)
		{
			this.connection = connection;
			this.statement = statement;
		}

		public void O(SqlColumn column, ColumnMapper mapper)
		{
			if (column.GetExpr() is SqlValueExpression)
			{
				mapper.Add(column, null, column.GetExpr().Evaluate().GetDataType());
				return;
			}
			if (column is SqlConstantColumn)
			{
				mapper.Add(column, null, ((SqlConstantColumn)column).Evaluate().GetDataType());
				return;
			}
			foreach (SqlTable table in SqlUtilities.GetSourceTables(statement))
			{
				if (column.GetTable() != null && !StringUtil.SD(column.GetTable().GetAlias(), table.GetAlias()) && !StringUtil.SD(column.GetTable().GetName(), table.GetName()))
				{
					continue;
				}
				ColumnInfo[] columns = connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
				foreach (ColumnInfo info in columns ?? new ColumnInfo[0])
				{
					if (StringUtil.SD(info.GetColumnName(), column.GetColumnName()))
					{
						mapper.Add(column, info, info.GetDataType());
						return;
					}
				}
			}
			mapper.Add(column, null, -99);
		}
	}
}
