/*
 * Runs NestedQueryTableNamer on statements accepted by NormalizationStepBase.u, except for a plain
 * select that reads a single source table.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class NestedQueryTableNameNormalizer : NormalizationStepBase
    {
        public NestedQueryTableNameNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.AppendNestedQueryTableName,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            NestedQueryTableNamer namer = new NestedQueryTableNamer(null,this.K);
            namer.Run(statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            if(!NormalizationStepBase.u(statement))
            {
                return false;
            }
            SqlQueryStatement query = (SqlQueryStatement)statement;
            // Skipped when all three hold: the query is a select, its main table is a source
            // table, and its table list has one entry. A select over two tables, or a query
            // passing u that is not a select, still applies.
            if((query is SqlSelectStatement) && query.GetTable().IsSourceTable() && ((SqlSelectStatement)query).GetTables().Size() == 1)
            {
                return false;
            }
            return true;
        }
    }
}
