/*
 * Runs a CombineCriteriaRewriter on statements accepted by NormalizationStepBase.u, giving the
 * statement both to the constructor and to Run, with K and L as the other arguments.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CombineCriteriaNormalizer : NormalizationStepBase
    {
        public CombineCriteriaNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.MinimizeCriteria,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            CombineCriteriaRewriter rewriter = new CombineCriteriaRewriter(null,this.K,statement);
            // No try block surrounds this call, unlike the steps here that are built on visitors.
            rewriter.Run(statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
