/*
 * Applies UniqueAliasRewriter to statements accepted by NormalizationStepBase.u; the rewriter gets
 * null and K, and Run gets L.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class UniqueAliasNormalizer : NormalizationStepBase
    {
        public UniqueAliasNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.UniqueAlias,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            UniqueAliasRewriter rewriter = new UniqueAliasRewriter(null,this.K);
            // The statement must be a SqlQueryStatement, because the cast throws for any other
            // type.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
