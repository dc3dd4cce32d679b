/*
 * Applies QueryAliasResolver to statements accepted by NormalizationStepBase.u, built with null
 * and K and run with L.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class TableAliasResolver : NormalizationStepBase
    {
        public TableAliasResolver(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ResolveTableAlias,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            // The statement is cast to SqlQueryStatement, which throws for any other statement
            // type.
            new QueryAliasResolver(null,this.K).Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
