/*
 * Each metadata hook is forwarded both ways, so a dialect can override either the provider's name
 * or the readable one. The provider calls its own override, which calls the readable virtual, and
 * that virtual's default calls the base implementation. The remaining protected helpers give
 * readable names to single-letter base members and pass their arguments through unchanged. No
 * state is held beyond what the base constructor takes.
 */
using System.Data;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// MetaDataProvider under the readable names the dialects of SqliteDriver use: each hook here
	/// is the provider hook of the same role (CreateColumnInfo is ReadColumnInfo, BuildMetaInfos
	/// ReadMetaInfos, ReadFieldValue ReadValue, CreateProvider LoadProviderAssembly, ProviderName
	/// GetProviderName, GetPrimaryKeyColumns ReadPrimaryKeyNames, MapDataType QN), so overriding
	/// either name changes the provider's behaviour.
	/// </summary>
	internal class DialectBase : MetaDataProvider
	{
		public DialectBase(IDataConnection impl) : base(impl)
		{
		}

		/// <summary>
		/// By default this returns the base provider name. GetProviderName below routes provider
		/// calls here, so overriding this method alone changes the name the provider reports.
		/// </summary>
		public virtual string ProviderName()
		{
			return base.GetProviderName();
		}

		public override string GetProviderName()
		{
			return ProviderName();
		}

		/// <summary>
		/// The readable hooks call base.X and never the override, which is what breaks the cycle.
		/// An override of CreateColumnInfo that calls ReadColumnInfo instead of
		/// base.CreateColumnInfo would loop back into itself until the stack overflows.
		/// </summary>
		protected internal virtual ColumnInfo CreateColumnInfo(SchemaRow resultSet, ItemList3<string> primaryKeys, string catalog, string schema, string table)
		{
			return base.ReadColumnInfo(resultSet, primaryKeys, catalog, schema, table);
		}

		/// <summary>
		/// The parameter names differ from the readable hook's, but the arguments pass through in
		/// the same order.
		/// </summary>
		protected internal override ColumnInfo ReadColumnInfo(SchemaRow row, ItemList3<string> columns, string catalog, string schema, string table)
		{
			return CreateColumnInfo(row, columns, catalog, schema, table);
		}

		protected internal virtual ItemList3<MetaInfo> BuildMetaInfos(IDataReader resultSet, SqlStatement select)
		{
			return base.ReadMetaInfos(resultSet, select);
		}

		protected internal override ItemList3<MetaInfo> ReadMetaInfos(IDataReader reader, SqlStatement statement)
		{
			return BuildMetaInfos(reader, statement);
		}

		protected internal virtual object ReadFieldValue(IDataReader reader, int ordinal, int type)
		{
			return base.ReadValue(reader, ordinal, type);
		}

		protected internal override object ReadValue(IDataReader reader, int index, int dataType)
		{
			return ReadFieldValue(reader, index, dataType);
		}

		protected internal virtual ProviderAssembly CreateProvider(string databaseProductName, string databaseProductVersion, IndexMap<string, string> additionalDialects)
		{
			return base.LoadProviderAssembly(databaseProductName, databaseProductVersion, additionalDialects);
		}

		protected internal override ProviderAssembly LoadProviderAssembly(string name, string path, IndexMap<string, string> properties)
		{
			return CreateProvider(name, path, properties);
		}

		internal virtual ItemList3<string> GetPrimaryKeyColumns(string catalog, string schema, string table)
		{
			return base.ReadPrimaryKeyNames(catalog, schema, table);
		}

		internal override ItemList3<string> ReadPrimaryKeyNames(string catalog, string schema, string table)
		{
			return GetPrimaryKeyColumns(catalog, schema, table);
		}

		/// <summary>
		/// Type names follow the same pattern: the int the provider gets from QN is whatever
		/// MapDataType returns.
		/// </summary>
		protected internal virtual int MapDataType(string sqlTypeName)
		{
			return base.QN(sqlTypeName);
		}

		protected internal override int QN(string typeName)
		{
			return MapDataType(typeName);
		}

		protected void CheckAPI()
		{
			Tj();
		}

		protected void Log(string message, int level)
		{
			u(message, level);
		}

		protected SchemaRow QueryInt(string sql, QueryParameterCollection parameters)
		{
			return v(sql, parameters);
		}

		/// <summary>
		/// This method and BuildColumnInfos pass identical arguments to e, so they give the same
		/// result; neither is virtual.
		/// </summary>
		protected ColumnInfo[] GetColumnsFromResultSet(SchemaRow rows, ItemList3<string> primaryKeys, string catalog, string schema, string table)
		{
			return e(rows, primaryKeys, catalog, schema, table);
		}

		protected ColumnInfo[] BuildColumnInfos(SchemaRow rows, ItemList3<string> primaryKeys, string catalog, string schema, string table)
		{
			return e(rows, primaryKeys, catalog, schema, table);
		}

		protected TableInfo[] GetTablesFromResultSet(SchemaRow rows, string catalog, string schema, bool returnTables)
		{
			return B(rows, catalog, schema, returnTables);
		}
	}
}
