namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    /// <summary>
    /// Rewrites nested joins using a rewriter that runs as a single-link chain.
    /// </summary>
    sealed class NestedJoinNormalizer : NormalizationStepBase
    {
        public NestedJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.NestedJoin,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            NestedJoinRewriter rewriter = new NestedJoinRewriter(null,this.K);
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
