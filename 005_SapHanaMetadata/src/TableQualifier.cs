/*
 * Fills in a missing catalog or schema on table references using database metadata. Tables are
 * looked up first and views second; a match stays as is when none is found and throws when it is
 * ambiguous. Apply recurses through both sides of a UNION, the main table and its join chain,
 * nested join tables, and the embedded SELECT of INSERT/UPDATE/DELETE statements. It also runs a
 * TableReferenceVisitor over each plain SELECT. Names that refer to common table expressions are
 * never looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdeFen.Sql;
using SapHana.Metadata;

namespace SapHana.Metadata {
  /*
  Fix the following SELECT or DML statements.
    For each table that lacks the catalog or schema name: use the database metadata to locate a matching table or view. If no matches are
    found then retain the table as is. If more than one match is found then throw an exception. Otherwise update the table name for the
    statement.
  */
  internal sealed class TableQualifier : NormalizerChainLink {
    /// <summary>
    /// Filled only on an instance's first Apply call, from that statement's WITH clause. Every
    /// later call on the same instance reuses it, including the recursive calls and any later
    /// statement.
    /// </summary>
    private HashSet<String> cteNames;

    public TableQualifier(NormalizerChainLink successor, IList<Exception> exceptions) : base(successor, exceptions) { }

    public override void Apply(SqlStatement statement, IDataMetadata metadata) {
      if (cteNames == null) {
        cteNames = CollectCteNames(statement.GetWithClause());
      }
      if (statement is SqlQueryStatement) {
        if (statement is SqlSelectUnionStatement) {
          Apply(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
          Apply(((SqlSelectUnionStatement)statement).GetRight(), metadata);
        } else {
          SqlSelectStatement select = (SqlSelectStatement)statement;
          // The visitor runs before the metadata check, so it runs even when no metadata is given.
          TableReferenceVisitor visitor = new TableReferenceVisitor(this, base.Errors, metadata);
          statement.Accept(visitor);
          if (metadata == null) {
            return;
          }
          SqlTable table = select.GetTable();
          if (table == null) {
            return;
          }
          if (table.IsFunctionValueTable()) {
            return;
          }
          // The qualified main table becomes the head of the join chain. Each joined table is then
          // qualified in turn.
          SqlTable qualified = QualifyTable(table, metadata);
          SqlJoin join = qualified.GetJoin();
          while (join != null) {
            SqlTable table2 = QualifyTable(join.GetTable(), metadata);
            if (!Object.ReferenceEquals(table2, join.GetTable())) {
              // When a joined table changed, a new SqlJoin is built with the old join type,
              // condition and flags but the qualified table. It is passed to ConditionRewriter.J
              // together with the old join, and the result replaces qualified.
              qualified = ConditionRewriter.J(qualified, join, new SqlJoin(join.GetJoinType(), table2, join.GetCondition(), join.IsEach(), join.HasOuter()));
            }
            // The walk continues from the join hanging off the table that was just qualified.
            join = table2.GetJoin();
          }
          select.SetTable(qualified);
        }
        return;
      }
      if (statement is SqlXsertStatement || statement is SqlUpdateStatement || statement is SqlDeleteStatement) {
        // The target table of the DML is qualified first. Then the embedded SELECT, if any, goes
        // through the query path above.
        statement.SetTable(QualifyTable(statement.GetTable(), metadata));
        SqlQueryStatement select;
        if (statement is SqlXsertStatement) {
          select = ((SqlXsertStatement)statement).GetSelect();
        } else if (statement is SqlUpdateStatement) {
          select = ((SqlUpdateStatement)statement).GetSelect();
        } else {
          select = ((SqlDeleteStatement)statement).GetSelect();
        }
        if (select != null) {
          Apply(select, metadata);
        }
      }
    }

    private SqlTable QualifyTable(SqlTable table, IDataMetadata db) {
      // A nested join is wrapped in a temporary SELECT with an empty column list, so the same
      // Apply path qualifies its table and join chain. If that path produced a different table, a
      // new table is built with null catalog, schema and name. It keeps the alias and the outer
      // join and takes the qualified nested join.
      if (table.IsNestedJoinTable()) {
        SqlSelectStatement select = new SqlSelectStatement(null);
        select.SetTable(table.GetNestedJoin());
        select.SetColumns(new SqlCollection<SqlColumn>());
        Apply(select, db);
        if (!Object.ReferenceEquals(table.GetNestedJoin(), select.GetTable())) {
          table = SqlTable.CreateBuilder(null, null, null).SetAlias(table.GetAlias()).SetJoin(table.GetJoin()).SetNestedJoin(select.GetTable()).SetQuery(null).SetTableValueFunction(null).Build();
        }
        return table;
      } else if (!table.IsNestedQueryTable() && !IsCteReference(table)) {
        if (table.GetCatalog() == null || table.GetSchema() == null) {
          TableInfo ti = FindTableInfo(table, db);
          if (ti != null) {
            // The table is copied through the Builder, taking its catalog and schema from the
            // match. With no match, the table stays as it was.
            table = new SqlTable.Builder(table).SetCatalog(ti.GetCatalogName()).SetSchema(ti.GetSchemaName()).Build();
          }
          return table;
        }
      }
      return table;
    }

    private static TableInfo FindTableInfo(SqlTable table, IDataMetadata db) {
      // The existing catalog and schema, either of which may be null, are passed with the name.
      // Views are searched only when the table lookup returns no match. An ambiguous table match
      // throws before views are tried.
      TableInfo[] tableMetadata = db.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
      TableInfo result = SelectSingle(table, tableMetadata);
      if (result != null) {
        return result;
      }
      TableInfo[] viewMetadata = db.GetViewMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
      result = SelectSingle(table, viewMetadata);
      return result;
    }

    private static TableInfo SelectSingle(SqlTable table, TableInfo[] ties) {
      // For example, two matches throw with the table's full name, one match is returned, and a
      // null or empty array gives null.
      if (ties != null && ties.Length > 1) {
        throw ErrorFormatter2.K("Table Ambiguous Exception", "Table '{0}' is ambiguous.", table.GetFullName());
      } else if (ties != null && ties.Length == 1) {
        return ties[0];
      } else {
        return null;
      }
    }

    private HashSet<string> CollectCteNames(SqlCollection<SqlCommonTableExpression> ctes) {
      var hashes = new HashSet<string>();
      if (ctes != null) {
        for (int index = 0; index < ctes.Size(); index++) {
          var cte = ctes.Get(index);
          // Names are lowercased here and in IsCteReference, so matching ignores case as far as
          // ToLower does.
          hashes.Add(cte.GetName().ToLower());
        }
      }
      return hashes;
    }

    private bool IsCteReference(SqlTable tab) {
      // Only simple tables with neither a catalog nor a schema can count as CTE references.
      return SqlUtilities.IsSimpleTable(tab) && tab.GetCatalog() == null && tab.GetSchema() == null && cteNames.Contains(tab.GetName().ToLower());
    }
  }
}
