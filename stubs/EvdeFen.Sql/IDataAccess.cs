// Stand-in for outside engine code (EvdeFen.Sql): the data-access contract a provider implements
// and the layers of a data-access chain pass on. Interface only.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	/// <summary>Connection life cycle, transactions, metadata, and statements executed with parameters.</summary>
	internal interface IDataAccess
	{
		void Connect();
		void Disconnect();
		void Reset();
		void TestConnection();
		IDataAccess GetNext();
		bool GetAutoCommit();
		void SetAutoCommit(bool autoCommit);
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
		int GetIsolationLevel();
		void SetIsolationLevel(int level);
		CatalogInfo[] GetCatalogs();
		SchemaInfo[] GetSchemas(string catalog);
		TableInfo[] GetTables(string catalog, string schema, string table, string[] types);
		ColumnInfo[] GetColumns(string catalog, string schema, string table, string column);
		PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table);
		ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction);
		IndexInfo[] GetIndexes(string catalog, string schema, string table);
		SpInfo[] GetProcedures(string catalog, string schema, string procedure);
		SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure);
		SpInfo[] GetFunctions(string catalog, string schema, string function);
		SpParameterInfo[] GetFunctionParameters(string catalog, string schema, string function);
		IDataStatement CreateStatement(SQLQuery query);
		PreparedResult PrepareQuery(IDataStatement statement);
		IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int maxRows);
		void CancelQuery(IDataStatement statement);
	}
}
