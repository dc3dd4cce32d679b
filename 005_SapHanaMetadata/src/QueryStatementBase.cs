using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A statement the driver runs itself, in steps: H sets the connection, aar the query, B the
	/// command type, v the data access (the connection's top access when none is set), abx
	/// prepares, aad runs with parameters: ValidateSource, ConnectIfNeeded, VerifyPermissions,
	/// PrepareQuery, OptimizeStatement, IsQueryAllowed, CreateResultSet, RegisterResultSet.
	/// Fields: U and g the connection, f the query, j its main table (or the procedure an ExecSp
	/// call runs), I the query flags (2: schema only, no rows), l whether permissions are checked,
	/// p whether the query only describes its columns, m whether system objects are included, P
	/// and b the prepared statement and what preparing it returned, izg the parameters, r the
	/// statement flags (r.m: the query is passed through as written).
	/// </summary>
	internal abstract class QueryStatementBase
	{
		protected internal DataConnection U;
		protected internal DataConnection g;
		protected internal SqlParser f;
		protected internal SqlTable j;
		protected internal int I;
		protected internal bool l = true;
		protected internal bool p;
		protected internal bool m;
		protected internal IDataStatement P;
		protected internal PreparedResult b;
		protected internal QueryParameterCollection izg = new QueryParameterCollection();
		protected internal StatementFlags r = new StatementFlags(false);
		private int commandType = 1;
		private IDataAccess access;
		private bool connected;
		private bool prepared;
		private IResultSet current;

		public void H(DataConnection connection)
		{
			this.U = connection;
			this.g = connection;
			this.r = new StatementFlags(connection != null && connection.ik());
		}

		public void aar(SqlParser query)
		{
			W(query);
			this.prepared = false;
		}

		public void B(int type)
		{
			this.commandType = type;
		}

		public void v(IDataAccess dataAccess)
		{
			this.access = dataAccess;
		}

		public void abx()
		{
			if (!prepared)
			{
				ApplyStatement(f);
				PrepareQuery();
				prepared = true;
			}
		}

		public IResultSet aad(QueryParameterCollection parameters)
		{
			this.izg = parameters ?? new QueryParameterCollection();
			ValidateSource();
			ConnectIfNeeded();
			VerifyPermissions();
			abx();
			OptimizeStatement();
			if (!IsQueryAllowed())
			{
				throw new EvaluationException("QueryStatement", "The query cannot be run: it reads no table and the source does not allow queries without one.");
			}
			return RegisterResultSet(CreateResultSet());
		}

		/// <summary>The query and the connection must be there.</summary>
		protected internal virtual void ValidateSource()
		{
			if (f == null || U == null)
			{
				throw new EvaluationException("QueryStatement", "The statement has no query or no connection.");
			}
		}

		protected internal virtual void ConnectIfNeeded()
		{
			RU();
		}

		/// <summary>A read-only connection runs only queries.</summary>
		protected internal virtual void VerifyPermissions()
		{
			if (l && f.GetStatementType() != StatementType.SELECT && !U.Do(f.GetStatementType().ToString()))
			{
				throw new EvaluationException("QueryStatement", "The connection is read-only; the " + f.GetStatementType() + " statement is not allowed.");
			}
		}

		/// <summary>Normalizes the query with the connection's normalization steps.</summary>
		protected internal virtual void PrepareQuery()
		{
			SqlParser.Normalize(f, U, g.Tw());
		}

		/// <summary>Changes nothing here; subclasses simplify the query and tell whether they did.</summary>
		public virtual bool OptimizeStatement()
		{
			return false;
		}

		public virtual bool IsQueryAllowed()
		{
			return true;
		}

		protected internal abstract IResultSet CreateResultSet();

		protected internal virtual IResultSet RegisterResultSet(IResultSet resultSet)
		{
			this.current = resultSet;
			return resultSet;
		}

		/// <summary>Takes the query and reads its main table.</summary>
		public virtual void ApplyStatement(SqlParser parser)
		{
			this.f = parser;
			this.j = parser == null || parser.GetStatement() == null ? null : parser.GetStatement().GetTable();
		}

		protected internal int W()
		{
			return commandType;
		}

		protected internal void W(SqlParser parser)
		{
			this.f = parser;
		}

		/// <summary>The row limit: the query's LIMIT, 0 for none.</summary>
		protected internal int t()
		{
			return f != null && f.GetSelect() != null && f.GetSelect().GetLimit() > 0 ? f.GetSelect().GetLimit() : 0;
		}

		/// <summary>Flag 2 when the query reads a table, so the source must be there.</summary>
		protected internal int abo()
		{
			return f != null && f.GetStatement() != null && f.GetStatement().GetTable() != null ? 2 : 0;
		}

		/// <summary>The data access statements run on.</summary>
		protected internal IDataAccess Rb()
		{
			return access ?? (g == null ? null : g.TM());
		}

		/// <summary>Connects the data access once.</summary>
		protected internal void RU()
		{
			if (!connected && Rb() != null)
			{
				Rb().Connect();
				connected = true;
			}
		}

		/// <summary>Requires a data access to run on.</summary>
		protected internal void RE()
		{
			if (Rb() == null)
			{
				throw new EvaluationException("QueryStatement", "The connection is not open.");
			}
		}

		/// <summary>The metadata the data access gives the normalizer, when it gives any.</summary>
		protected internal IDataMetadata RR()
		{
			return Rb() as IDataMetadata;
		}

		/// <summary>Creates and prepares the statement for a query; b keeps what preparing returned.</summary>
		protected internal IDataStatement kM(IDataAccess dataAccess, SQLQuery query)
		{
			IDataStatement statement = dataAccess.CreateStatement(query);
			this.b = dataAccess.PrepareQuery(statement);
			return statement;
		}

		/// <summary>Makes sure the query's scope (its main table) is read.</summary>
		protected internal void abT()
		{
			if (j == null)
			{
				ApplyStatement(f);
			}
		}

		protected internal ColumnResolver q(ConnectionWrapper connection, SqlStatement statement)
		{
			return new ColumnResolver(connection, statement);
		}

		/// <summary>m: the statement is passed to the source as written, without local changes.</summary>
		protected internal sealed class StatementFlags
		{
			private readonly bool passthrough;

			public StatementFlags(bool passthrough)
			{
				this.passthrough = passthrough;
			}

			public bool m()
			{
				return passthrough;
			}
		}
	}
}
