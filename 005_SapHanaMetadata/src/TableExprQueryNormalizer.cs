/*
 * Runs a QueryAliasResolver whose first argument is a SubQueryWrapper around a
 * SelectSubQueryNormalizer, for statements accepted by NormalizationStepBase.u; the option comes
 * from the caller.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class TableExprQueryNormalizer : NormalizationStepBase
    {
        public TableExprQueryNormalizer(NormalizationOptions option, IDataMetadata metadata, IList<Exception> errors) : base(option,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            QueryAliasResolver resolver = new QueryAliasResolver(new SubQueryWrapper(new SelectSubQueryNormalizer(null,this.K),this.K),this.K);
            // The cast to SqlQueryStatement throws for any other statement type.
            resolver.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
