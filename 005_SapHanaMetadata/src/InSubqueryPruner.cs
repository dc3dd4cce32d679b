/*
 * Finds, in the WHERE criteria of a single-table statement, each `col IN (SELECT col FROM same
 * table)` reached only through AND nodes and replaces it with `col IS NOT NULL`. Apply skips join
 * queries and UPDATE statements with a FROM list. It then calls Prune recursively and writes the
 * criteria back only when a different tree object comes back. Prune rebuilds only the AND nodes
 * whose children changed. IsRedundantInSubquery accepts a subquery only if it cannot filter rows
 * and selects the same single column, and IsSameTable compares catalog, schema and name.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using SapHana.Metadata;

namespace SapHana.Metadata {
  internal sealed class InSubqueryPruner : NormalizerChainLink {
    public InSubqueryPruner(NormalizerChainLink successor, IList<Exception> exceptions) : base(successor, exceptions) { }

    public override void Apply(SqlStatement statement, IDataMetadata metadata) {
      SqlConditionNode criteria = statement.GetCriteria();
      // With joins, or an UPDATE ... FROM list, the outer column may belong to another table
      // rather than the statement's own table.
      var update = statement as SqlUpdateStatement;
      if (statement.IsJoinQuery() || (update != null && update.GetFromClause() != null && update.GetFromClause().Size() > 0)) {
        return;
      }
      // When criteria is null, Prune returns null, the reference check below sees no change, and
      // nothing is written.
      SqlConditionNode pruned = Prune(criteria, statement.GetTable());
      // Criteria are written back only on change.
      if (!Object.ReferenceEquals(pruned, criteria)) {
        statement.SetCriteria(pruned);
      }
    }

    private SqlConditionNode Prune(SqlConditionNode node, SqlTable table) {
      if (node is SqlCondition) {
        var condition = (SqlCondition)node;
        // Only AND nodes are descended. An OR node and everything under it come back unchanged.
        if (condition.GetLogicOp() == SqlLogicalOperator.And) {
          SqlExpression left = condition.GetLeft();
          SqlExpression right = condition.GetRight();
          SqlExpression c1 = left;
          SqlExpression c2 = right;
          if (left is SqlConditionNode) {
            c1 = Prune((SqlConditionNode)left, table);
          }
          if (right is SqlConditionNode) {
            c2 = Prune((SqlConditionNode)right, table);
          }
          bool changed = false;
          if (!Object.ReferenceEquals(c1, left)) {
            changed = true;
          }
          if (!Object.ReferenceEquals(c2, right)) {
            changed = true;
          }
          if (changed) {
            // A null child drops out, and the other side takes the place of the AND. If both are
            // null, the whole AND becomes null.
            if (c1 == null && c2 == null) {
              return null;
            } else if (c1 == null) {
              return (SqlConditionNode)c2;
            } else if (c2 == null) {
              return (SqlConditionNode)c1;
            }
            // The new node keeps the original operator. Unchanged sibling subtrees are reused, not
            // copied.
            return new SqlCondition(c1, condition.GetLogicOp(), c2);
          }
        }
      } else if (node is SqlCriteria) {
        // col IN (SELECT col FROM the same table) keeps exactly the rows whose col is not NULL.
        if (IsRedundantInSubquery((SqlCriteria)node, table)) {
          // For example, in a query on T, `id IN (SELECT id FROM T)` becomes `id IS NOT NULL` on
          // the same left column.
          return new SqlCriteria(((SqlCriteria)node).GetLeft(), ComparisonType.IS_NOT, new SqlValueExpression(SqlValueType.NULL, null));
        }
      }
      return node;
    }
    
    private bool IsRedundantInSubquery(SqlCriteria criteria, SqlTable table) {
      if (criteria == null) {
        return false;
      }
      if (criteria.GetOperator() != ComparisonType.IN) {
        return false;
      }
      if (criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight() is SqlSubQueryExpression) {
        var left = (SqlGeneralColumn)criteria.GetLeft();
        var right = ((SqlSubQueryExpression)criteria.GetRight()).GetQuery();
        // Any WHERE, join, limit or offset in the subquery could filter rows, so the IN would no
        // longer be true for every non-NULL value of that table.
        if (right.GetCriteria() != null) {
          return false;
        }
        if (right.GetJoins() != null && right.GetJoins().Size() > 0) {
          return false;
        }
        // Only positive values count as a limit or offset; zero or a negative value is treated as
        // not set.
        if (right.GetLimit() > 0) {
          return false;
        }
        if (right.GetOffset() > 0) {
          return false;
        }
        var columns = right.GetColumns();
        if (columns == null || columns.Size() != 1) {
          return false;
        }
        // Only the column names are compared. A table qualifier on the outer column is not checked
        // against the subquery's table.
        if (!StringUtil.SD(left.GetColumnName(), columns.Get(0).GetColumnName())) {
          return false;
        }
        if (IsSameTable(table, right.GetTable())) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A null table on either side gives false, so a subquery with no table is never pruned.
    /// </summary>
    private bool IsSameTable(SqlTable e, SqlTable o) {
      if (e == null || o == null) {
        return false;
      }
      if (!StringUtil.SD(e.GetCatalog(), o.GetCatalog())) {
        return false;
      }
      if (!StringUtil.SD(e.GetSchema(), o.GetSchema())) {
        return false;
      }
      if (!StringUtil.SD(e.GetName(), o.GetName())) {
        return false;
      }
      return true;
    }
  }
}
