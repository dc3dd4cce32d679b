/*
 * Applies CountDistinctRewriter to statements accepted by NormalizationStepBase.u; the rewriter
 * gets null and K, and Run gets L.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CountDistinctNormalizer : NormalizationStepBase
    {
        public CountDistinctNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.Count_Distinct,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            CountDistinctRewriter rewriter = new CountDistinctRewriter(null,this.K);
            // Needs a SqlQueryStatement, because the cast throws for any other statement type.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
