// Stand-in for outside engine code (EvdeFen.Sql): holds a SQL statement as text, as a parsed tree,
// or both, and tells its kind. Parsing SQL text into a tree is the SQL engine's work: a parser
// made from text alone has no tree (GetStatement returns null) and keeps a NotSupportedException
// in failedParseException for callers that need the tree. The kind of a text-only statement is
// read from its first keyword.
using System;
using System.Collections.Generic;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class SqlParser : ICloneable
	{
		public Exception failedParseException;
		private string original;
		private SqlStatement statement;
		private StatementType statementType;

		public SqlParser(string text) : this(text, null, TypeOfText(text))
		{
		}

		public SqlParser(SqlStatement statement) : this(null, statement, TypeOfStatement(statement))
		{
		}

		public SqlParser(string text, SqlStatement statement, StatementType statementType)
		{
			this.original = text;
			this.statement = statement;
			this.statementType = statementType;
			if (statement == null && text != null)
			{
				this.failedParseException = new NotSupportedException("SqlParser: parsing SQL text into a statement tree needs the SQL engine.");
			}
		}

		public static SqlParser Parse(string text)
		{
			return new SqlParser(text);
		}

		/// <summary>Runs the normalization steps the options enable over the parsed statement, in place.</summary>
		public static void Normalize(SqlParser parser, IDataConnection connection, NormalizationOption option)
		{
			if (parser.GetStatement() == null || option == null)
			{
				return;
			}
			new NormalizationPipeline(option, connection as IDataMetadata, new List<Exception>()).Normalize(parser.GetStatement());
		}

		/// <summary>The SQL text the parser was made from, or null when it was made from a tree.</summary>
		public string GetOriginal()
		{
			return this.original;
		}

		public SqlStatement GetStatement()
		{
			return this.statement;
		}

		public StatementType GetStatementType()
		{
			return this.statementType;
		}

		public SqlQueryStatement GetSelect()
		{
			return this.statement as SqlQueryStatement;
		}

		public SqlUpdateStatement GetUpdate()
		{
			return this.statement as SqlUpdateStatement;
		}

		public SqlDeleteStatement GetDelete()
		{
			return this.statement as SqlDeleteStatement;
		}

		public SqlXsertStatement GetInsert()
		{
			return this.statementType == StatementType.UPSERT ? null : this.statement as SqlXsertStatement;
		}

		public SqlXsertStatement GetUpsert()
		{
			return this.statementType == StatementType.UPSERT ? this.statement as SqlXsertStatement : null;
		}

		/// <summary>The statement when it is a GETDELETED query, otherwise null.</summary>
		public SqlStatement GetGetDeleted()
		{
			return this.statementType == StatementType.GETDELETED ? this.statement : null;
		}

		/// <summary>A copy holding a copy of the statement tree, so edits to the copy leave this parser alone.</summary>
		public object Clone()
		{
			SqlParser copy = (SqlParser)MemberwiseClone();
			if (this.statement != null)
			{
				copy.statement = (SqlStatement)this.statement.Clone();
			}
			return copy;
		}

		public override string ToString()
		{
			return this.original ?? (this.statement == null ? "" : this.statement.ToString());
		}

		private static StatementType TypeOfStatement(SqlStatement statement)
		{
			if (statement is SqlSelectIntoStatement)
			{
				return StatementType.SELECTINTO;
			}
			if (statement is SqlQueryStatement)
			{
				return StatementType.SELECT;
			}
			if (statement is SqlXsertStatement)
			{
				return StatementType.INSERT;
			}
			if (statement is SqlUpdateStatement)
			{
				return StatementType.UPDATE;
			}
			if (statement is SqlDeleteStatement)
			{
				return StatementType.DELETE;
			}
			return StatementType.UNKNOWN;
		}

		/// <summary>The kind named by the first keyword; a SELECT with an INTO before its FROM is a SELECT INTO.</summary>
		private static StatementType TypeOfText(string text)
		{
			if (text == null)
			{
				return StatementType.UNKNOWN;
			}
			string trimmed = text.TrimStart(' ', '\t', '\r', '\n', '(');
			int end = 0;
			while (end < trimmed.Length && char.IsLetter(trimmed[end]))
			{
				end++;
			}
			switch (trimmed.Substring(0, end).ToUpperInvariant())
			{
				case "SELECT":
				case "WITH":
					string upper = trimmed.ToUpperInvariant();
					int into = upper.IndexOf(" INTO ", StringComparison.Ordinal);
					int from = upper.IndexOf(" FROM ", StringComparison.Ordinal);
					return into >= 0 && (from < 0 || into < from) ? StatementType.SELECTINTO : StatementType.SELECT;
				case "INSERT": return StatementType.INSERT;
				case "UPSERT":
				case "REPLACE": return StatementType.UPSERT;
				case "UPDATE": return StatementType.UPDATE;
				case "DELETE": return StatementType.DELETE;
				case "GETDELETED": return StatementType.GETDELETED;
				default: return StatementType.UNKNOWN;
			}
		}
	}
}
