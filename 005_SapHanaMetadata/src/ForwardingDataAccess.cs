/*
 * Wraps another data access in m: metadata queries, auto-commit, isolation level, statement
 * creation, prepare and execute pass through Call, which hands a delegate bound to m and its
 * arguments to the invoker's InvokeWithRetry. Life-cycle, transaction and cancel calls go to m
 * directly and never through the invoker. m must be set before any call, since every member
 * dereferences it, and the invoker in v is created lazily on first use.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A data access that forwards to another one (m) through an invoker (v, made by CreateProxy),
	/// so that a subclass can retry calls; jff is the connection. The life-cycle and transaction
	/// calls are virtual for subclasses to take over.
	/// </summary>
	internal abstract class ForwardingDataAccess : IDataAccess
	{
		protected IDataAccess m;
		protected IDataConnection jff;
		protected DataAccessInvoker v;

		/// <summary>
		/// Virtual, so a subclass can build the invoker its own way; Call invokes it only while v
		/// is still null.
		/// </summary>
		public virtual void CreateProxy()
		{
			this.v = new DataAccessInvoker();
		}

		/// <summary>
		/// The arguments are passed in the order of the delegate's parameters, and the result comes
		/// back as object for the caller to cast.
		/// </summary>
		private object Call(Delegate method, params object[] args)
		{
			if (this.v == null)
			{
				CreateProxy();
			}
			return this.v.InvokeWithRetry(method, args);
		}

		/// <summary>
		/// These calls reach m directly, not through InvokeWithRetry.
		/// </summary>
		public virtual void Connect() { this.m.Connect(); }
		public virtual void Disconnect() { this.m.Disconnect(); }
		public virtual void Reset() { this.m.Reset(); }
		public virtual void TestConnection() { this.m.TestConnection(); }
		public virtual void BeginTransaction() { this.m.BeginTransaction(); }
		public virtual void CommitTransaction() { this.m.CommitTransaction(); }
		public virtual void RollbackTransaction() { this.m.RollbackTransaction(); }

		/// <summary>
		/// Gives the wrapped access itself, so calls made on it skip the invoker.
		/// </summary>
		public IDataAccess GetNext() { return this.m; }
		/// <summary>
		/// Each delegate is bound to the current m when the method runs, so replacing m redirects
		/// later calls; value results come back boxed and are unboxed by the cast.
		/// </summary>
		public bool GetAutoCommit() { return (bool)Call(new Func<bool>(m.GetAutoCommit)); }
		/// <summary>
		/// Setters pass an Action, and the object that Call returns is ignored.
		/// </summary>
		public void SetAutoCommit(bool autoCommit) { Call(new Action<bool>(m.SetAutoCommit), autoCommit); }
		public int GetIsolationLevel() { return (int)Call(new Func<int>(m.GetIsolationLevel)); }
		public void SetIsolationLevel(int level) { Call(new Action<int>(m.SetIsolationLevel), level); }
		public CatalogInfo[] GetCatalogs() { return (CatalogInfo[])Call(new Func<CatalogInfo[]>(m.GetCatalogs)); }
		public SchemaInfo[] GetSchemas(string catalog) { return (SchemaInfo[])Call(new Func<string, SchemaInfo[]>(m.GetSchemas), catalog); }
		public TableInfo[] GetTables(string catalog, string schema, string table, string[] types) { return (TableInfo[])Call(new Func<string, string, string, string[], TableInfo[]>(m.GetTables), catalog, schema, table, types); }
		public ColumnInfo[] GetColumns(string catalog, string schema, string table, string column) { return (ColumnInfo[])Call(new Func<string, string, string, string, ColumnInfo[]>(m.GetColumns), catalog, schema, table, column); }
		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) { return (PrimaryKeyInfo[])Call(new Func<string, string, string, PrimaryKeyInfo[]>(m.GetPrimaryKeys), catalog, schema, table); }
		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction) { return (ForeignKeyInfo[])Call(new Func<string, string, string, int, ForeignKeyInfo[]>(m.GetForeignKeys), catalog, schema, table, direction); }
		public IndexInfo[] GetIndexes(string catalog, string schema, string table) { return (IndexInfo[])Call(new Func<string, string, string, IndexInfo[]>(m.GetIndexes), catalog, schema, table); }
		public SpInfo[] GetProcedures(string catalog, string schema, string procedure) { return (SpInfo[])Call(new Func<string, string, string, SpInfo[]>(m.GetProcedures), catalog, schema, procedure); }
		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) { return (SpParameterInfo[])Call(new Func<string, string, string, SpParameterInfo[]>(m.GetProcedureParameters), catalog, schema, procedure); }
		public SpInfo[] GetFunctions(string catalog, string schema, string function) { return (SpInfo[])Call(new Func<string, string, string, SpInfo[]>(m.GetFunctions), catalog, schema, function); }
		public SpParameterInfo[] GetFunctionParameters(string catalog, string schema, string function) { return (SpParameterInfo[])Call(new Func<string, string, string, SpParameterInfo[]>(m.GetFunctionParameters), catalog, schema, function); }
		public IDataStatement CreateStatement(SQLQuery query) { return (IDataStatement)Call(new Func<SQLQuery, IDataStatement>(m.CreateStatement), query); }
		public PreparedResult PrepareQuery(IDataStatement statement) { return (PreparedResult)Call(new Func<IDataStatement, PreparedResult>(m.PrepareQuery), statement); }
		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int maxRows) { return (IResultSet)Call(new Func<IDataStatement, QueryParameterCollection, int, IResultSet>(m.ExecuteQuery), statement, parameters, maxRows); }
		/// <summary>
		/// Cancellation goes straight to m, outside the invoker, like the life-cycle calls.
		/// </summary>
		public void CancelQuery(IDataStatement statement) { this.m.CancelQuery(statement); }
	}
}
