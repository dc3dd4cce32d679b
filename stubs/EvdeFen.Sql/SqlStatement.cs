// Stand-in for outside engine code (EvdeFen.Sql): a parsed SQL statement that holds what the
// parser or the project code gives it (target or FROM table, column list, WHERE condition, WITH
// clause). It renders no SQL and runs nothing itself.
using System;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal abstract class SqlStatement : ICloneable
	{
		private SqlTable table;
		private SqlCollection<SqlColumn> columns;
		private SqlConditionNode criteria;
		private SqlCollection<SqlCommonTableExpression> withClause;
		private object parameterList;
		private readonly object dialectProcessor;

		protected SqlStatement(object dialectProcessor)
		{
			this.dialectProcessor = dialectProcessor;
		}

		public virtual SqlTable GetTable() { return this.table; }
		public virtual void SetTable(SqlTable table) { this.table = table; }
		public SqlCollection<SqlColumn> GetColumns() { return this.columns; }
		public void SetColumns(SqlCollection<SqlColumn> columns) { this.columns = columns; }
		public SqlConditionNode GetCriteria() { return this.criteria; }
		public void SetCriteria(SqlConditionNode criteria) { this.criteria = criteria; }
		public SqlCollection<SqlCommonTableExpression> GetWithClause() { return this.withClause; }
		public void SetWithClause(SqlCollection<SqlCommonTableExpression> withClause) { this.withClause = withClause; }

		/// <summary>The statement's parameter markers as the parser collected them.</summary>
		public object GetParameterList() { return this.parameterList; }
		public void SetParameterList(object parameterList) { this.parameterList = parameterList; }
		public object GetDialectProcessor() { return this.dialectProcessor; }

		/// <summary>True when the main table is joined to others.</summary>
		public virtual bool IsJoinQuery()
		{
			return this.GetTable() != null && this.GetTable().HasJoin();
		}

		/// <summary>Walks this statement with the visitor, as the visitor walks a parsed query.</summary>
		public void Accept(SqlModifier visitor)
		{
			visitor.Modify(new SqlParser(this));
		}

		/// <summary>A copy whose lists are new lists holding the same nodes, so the copy's lists can
		/// be edited without touching this statement.</summary>
		public virtual object Clone()
		{
			SqlStatement copy = (SqlStatement)this.MemberwiseClone();
			copy.columns = CopyOf(this.columns);
			copy.withClause = CopyOf(this.withClause);
			return copy;
		}

		protected static SqlCollection<T> CopyOf<T>(SqlCollection<T> list)
		{
			if (list == null)
				return null;
			SqlCollection<T> copy = new SqlCollection<T>();
			for (int i = 0; i < list.Size(); i++)
				copy.Add(list.Get(i));
			return copy;
		}
	}
}
