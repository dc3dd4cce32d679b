/*
 * Applies CriteriaSubQueryRewriter to statements accepted by NormalizationStepBase.u, and hands
 * the CriteriaWithSubQuery option to the rewriter as its first argument.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CriteriaSubQueryNormalizer : NormalizationStepBase
    {
        public CriteriaSubQueryNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.CriteriaWithSubQuery,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            CriteriaSubQueryRewriter rewriter = new CriteriaSubQueryRewriter(NormalizationOptions.CriteriaWithSubQuery,null,this.K);
            // The cast needs a SqlQueryStatement; any other statement type throws
            // InvalidCastException.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
