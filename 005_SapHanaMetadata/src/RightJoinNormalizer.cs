/*
 * Applies RightJoinRewriter to statements accepted by NormalizationStepBase.u; the rewriter gets
 * null and K, and Run gets L.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class RightJoinNormalizer : NormalizationStepBase
    {
        public RightJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.RightJoin,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            RightJoinRewriter rewriter = new RightJoinRewriter(null,this.K);
            // The cast needs a SqlQueryStatement and throws InvalidCastException for any other
            // type.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
