using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Collects the result columns of a query as ColumnResolver finds them: K(bool) tells whether
	/// the query joins tables (names then keep their table), P(mapper) the type mapper of the
	/// connection, P() the first error met (null for none), K() and G() the columns found. With a
	/// flexible schema an unknown column is reported as text instead of an error.
	/// </summary>
	internal class ColumnMapper
	{
		private readonly bool flexibleSchema;
		private readonly ItemList3<ColumnInfo> columns = new ItemList3<ColumnInfo>();
		private bool join;
		private DataTypeMapper typeMapper;
		private Exception error;

		public ColumnMapper(bool flexibleSchema)
		{
			this.flexibleSchema = flexibleSchema;
		}

		public void K(bool isJoin)
		{
			this.join = isJoin;
		}

		public ColumnMapper K()
		{
			return this;
		}

		public void P(DataTypeMapper mapper)
		{
			this.typeMapper = mapper;
		}

		public Exception P()
		{
			return error;
		}

		public ColumnInfo[] G()
		{
			return columns.ToArray();
		}

		/// <summary>Adds the column found for a select column, or for an unknown one text or the error.</summary>
		internal void Add(SqlColumn column, ColumnInfo found, int dataType)
		{
			string name = column.HasAlias() ? column.GetAlias() : column.GetColumnName();
			SqlTable table = column.GetTable();
			if (found == null && dataType == -99)
			{
				if (!flexibleSchema)
				{
					if (error == null)
					{
						error = new EvaluationException("ColumnMapper", "Column '" + column.GetColumnName() + "' was not found.");
					}
					return;
				}
				dataType = 16;
			}
			if (found != null)
			{
				columns.Add(MetaInfo.CreateFrom(columns.Count, found.GetTableName(), join && table != null ? table.GetAlias() : found.GetTableName(), found.GetColumnName(), name, found));
				return;
			}
			DataTypeMapper mapper = typeMapper ?? DataTypeMapper.L;
			int size = mapper == null ? DefaultSizes.P(dataType) : mapper.GetColumnSize(dataType, -1, true);
			int precision = mapper == null ? DefaultSizes.D(dataType, size) : mapper.GetPrecision(dataType);
			int scale = mapper == null ? DefaultSizes.W(dataType) : mapper.GetScale(dataType);
			columns.Add(new MetaInfo(columns.Count, null, null, table == null ? null : table.GetName(), table == null ? null : table.GetAlias(), column.GetColumnName(), name, dataType, 0, size, precision, scale, false, true, false, true, true, false, false, null, null, null));
		}
	}
}
