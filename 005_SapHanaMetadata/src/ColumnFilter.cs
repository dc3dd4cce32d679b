using System;
using System.Text;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Table preparation for writing rows: t picks the key columns, PrepareTable drops an old
	/// target, CreateTable writes CREATE TABLE from column metadata, with the provider's type table
	/// when one is given and plain SQL types otherwise.
	/// </summary>
	internal static class ColumnFilter
	{
		/// <summary>Whether the column is a key of the merge or insert.</summary>
		public static bool t(ColumnInfo column, QueryOptions options)
		{
			return column.GetIsKey();
		}

		/// <summary>Drops the target table; a missing table is not an error.</summary>
		public static void PrepareTable(DbCommandRunner executor, SqlTable table)
		{
			try
			{
				Run(executor, "DROP TABLE " + SqlBuilder.CreateBuilder().BuildTable(table));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>CREATE TABLE table (column type, ..., PRIMARY KEY(keys)); keys default to the key columns.</summary>
		public static void CreateTable(DbCommandRunner executor, SqlTable table, ColumnInfo[] columns, string[] keyColumns, ValueList typeMappings, QueryOptions options)
		{
			StringBuilder sql = new StringBuilder("CREATE TABLE ").Append(SqlBuilder.CreateBuilder().BuildTable(table)).Append(" (");
			StringBuilder keys = new StringBuilder();
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnInfo column = columns[i];
				sql.Append(i > 0 ? ", " : "").Append(column.GetColumnName()).Append(' ').Append(TypeName(column, typeMappings));
				bool key = keyColumns != null ? Array.IndexOf(keyColumns, column.GetColumnName()) >= 0 : t(column, options);
				if (key)
				{
					keys.Append(keys.Length > 0 ? ", " : "").Append(column.GetColumnName());
				}
			}
			if (keys.Length > 0)
			{
				sql.Append(", PRIMARY KEY(").Append(keys).Append(')');
			}
			Run(executor, sql.Append(')').ToString());
		}

		private static void Run(DbCommandRunner executor, string sql)
		{
			IDataStatement statement = executor.CreateStatement(new SQLQuery(SqlParser.Parse(sql), 1));
			IResultSet result = executor.ExecuteQuery(statement, new QueryParameterCollection(), 0);
			if (result != null)
			{
				result.Close();
			}
			statement.Close();
		}

		/// <summary>The first type-table row for the type whose size limit holds the column, else a plain SQL type.</summary>
		private static string TypeName(ColumnInfo column, ValueList typeMappings)
		{
			int size = column.GetColumnSize();
			for (int i = 0; typeMappings != null && i < typeMappings.Count; i++)
			{
				TypeMapping2 mapping = typeMappings[i] as TypeMapping2;
				if (mapping != null && (mapping.O == column.GetDataType() || mapping.k == column.GetDataType()) && (size <= mapping.D || mapping.D <= 0))
				{
					if (mapping.b == null)
					{
						return string.Format(mapping.G, mapping.D);
					}
					if (mapping.b.Contains("scale"))
					{
						return string.Format(mapping.G, column.GetPrecision() > 0 ? column.GetPrecision().ToString() : mapping.u, column.GetPrecision() > 0 ? column.GetScale().ToString() : mapping.v);
					}
					return string.Format(mapping.G, size > 0 ? size : mapping.D);
				}
			}
			switch (column.GetDataType())
			{
				case 1: return "VARBINARY(" + (size > 0 ? size : 2000) + ")";
				case 2: return "TINYINT";
				case 3: return "BOOLEAN";
				case 5: return "DATE";
				case 6: return "TIMESTAMP";
				case 7:
				case 21: return "DECIMAL(" + Math.Max(column.GetPrecision(), 1) + ", " + column.GetScale() + ")";
				case 8: return "DOUBLE PRECISION";
				case 9: return "VARCHAR(36)";
				case 10: return "SMALLINT";
				case 11: return "INTEGER";
				case 12: return "BIGINT";
				case 15: return "REAL";
				case 17: return "TIME";
				default: return "VARCHAR(" + (size > 0 ? size : 2000) + ")";
			}
		}
	}
}
