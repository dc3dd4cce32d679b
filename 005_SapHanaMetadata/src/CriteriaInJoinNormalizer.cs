/*
 * Applies CriteriaInJoinRewriter to statements accepted by NormalizationStepBase.u; the rewriter
 * gets null and K, and Run gets L.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CriteriaInJoinNormalizer : NormalizationStepBase
    {
        public CriteriaInJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.CriteriaInJoin,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            CriteriaInJoinRewriter rewriter = new CriteriaInJoinRewriter(null,this.K);
            // The cast to SqlQueryStatement throws InvalidCastException if another statement type
            // reaches this method.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
