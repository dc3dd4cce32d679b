/*
 * Renames select-list columns whose aliases clash, by adding the number of clashing columns to the
 * end of the alias. Transform casts the statement and calls FixDuplicateAliases, which acts only
 * on selects: it takes the column collection, lets RenameDuplicateAliases update entries in it,
 * and stores the collection back. Two columns count as clashing when StringHelper2.q matches their
 * aliases and their table aliases also match, where a column without a table is compared using the
 * select's main table. Columns are processed from last to first, so the later columns are renamed
 * first and the earlier ones are checked against those new names.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class UniqueAliasFixer : NormalizationStepBase
    {
        public UniqueAliasFixer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.FixUniqueAlias,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            try
            {
                // Exceptions, including a failed cast for a statement that is not a query, are
                // added to K; the returned statement is not used.
                FixDuplicateAliases((SqlQueryStatement)statement);
            }
            catch(Exception e)
            {
                this.K.Add(e);
            }
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
        private static SqlQueryStatement FixDuplicateAliases(SqlQueryStatement query)
        {
            // A query that is not a select is returned unchanged.
            if((query is SqlSelectStatement))
            {
                SqlSelectStatement select = (SqlSelectStatement)query;
                SqlCollection<SqlColumn> columns = select.GetColumns();
                select.GetHavingClause();
                select.GetCriteria();
                select.GetOrderBy();
                select.GetGroupBy();
                select.GetTables();
                select.GetParameterList();
                select.GetFromLast();
                select.GetLimitExpr();
                select.GetOffsetExpr();
                // The main table is passed so that columns without their own table can be compared
                // against it.
                RenameDuplicateAliases(columns,select.GetTable());
                select.SetColumns(columns);
                return select;
            }
            else
            {
                return query;
            }
        }
        private static void RenameDuplicateAliases(SqlCollection<SqlColumn> columns, SqlTable table)
        {
            if(columns == null)
            {
                return ;
            }
            // Walking backwards means each later column already has its new alias when earlier
            // columns are counted. Example: for three columns without tables, all aliased A, where
            // q matches A with A but not with A1 or A2, index 2 counts two matches and becomes A2,
            // index 1 then counts one and becomes A1, and index 0 counts none and stays A.
            for(int index = columns.Size() - 1; index >= 0; index--)
            {
                SqlColumn column = columns.Get(index);
                // Only general columns that are not wildcards, and formula columns, are checked or
                // renamed; any other column keeps its alias.
                if(((column is SqlGeneralColumn) && !(column is SqlWildcardColumn)) || (column is SqlFormulaColumn))
                {
                    string alias = column.GetAlias();
                    int duplicates = 0;
                    if(alias != null)
                    {
                        for(int otherIndex = 0; otherIndex < columns.Size(); otherIndex++)
                        {
                            SqlColumn other = columns.Get(otherIndex);
                            if(otherIndex != index && other.GetAlias() != null)
                            {
                                bool duplicate = false;
                                // Once the aliases match, the tables decide: if both columns have
                                // tables, their table aliases must match; if only one has a table,
                                // that table's alias must match the main table's alias; if neither
                                // has a table, it is a clash.
                                if(StringHelper2.q(alias,other.GetAlias()))
                                {
                                    if(other.GetTable() != null && column.GetTable() != null)
                                    {
                                        string otherTableAlias = other.GetTable().GetAlias();
                                        string columnTableAlias = column.GetTable().GetAlias();
                                        if(StringHelper2.q(otherTableAlias,columnTableAlias))
                                        {
                                            duplicate = true;
                                        }
                                    }
                                    else if(other.GetTable() != null)
                                    {
                                        string otherTableAlias = other.GetTable().GetAlias();
                                        string tableAlias = table.GetAlias();
                                        if(StringHelper2.q(otherTableAlias,tableAlias))
                                        {
                                            duplicate = true;
                                        }
                                    }
                                    else if(column.GetTable() != null)
                                    {
                                        string columnTableAlias = column.GetTable().GetAlias();
                                        string tableAlias = table.GetAlias();
                                        if(StringHelper2.q(columnTableAlias,tableAlias))
                                        {
                                            duplicate = true;
                                        }
                                    }
                                    else
                                    {
                                        duplicate = true;
                                    }
                                }
                                if(duplicate)
                                {
                                    duplicates++;
                                }
                            }
                        }
                    }
                    // The suffix is the count of clashes, not a position, so a column that clashes
                    // with two others gets the suffix 2.
                    if(duplicates > 0)
                    {
                        string newAlias = alias + duplicates;
                        if((column is SqlGeneralColumn))
                        {
                            // A new column object is built with the new alias and the other parts
                            // copied from the old one, then put at the same index.
                            column = new SqlGeneralColumn(column.GetTable(),column.GetColumnName(),newAlias,column.GetValueExpr());
                        }
                        else if((column is SqlFormulaColumn))
                        {
                            column = new SqlFormulaColumn(column.GetColumnName(),newAlias,((SqlFormulaColumn)column).GetParameters(),((SqlFormulaColumn)column).GetOverClause());
                        }
                        columns.Set(index,column);
                    }
                }
            }
        }
    }
}
