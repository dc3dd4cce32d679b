/*
 * Applies ConstantColumnRewriter to statements accepted by NormalizationStepBase.u, passing K to
 * the rewriter and L to Run.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class ConstantColumnNormalizer : NormalizationStepBase
    {
        public ConstantColumnNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ConstantColumn,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            ConstantColumnRewriter rewriter = new ConstantColumnRewriter(null,this.K);
            // The cast requires a SqlQueryStatement; any other statement type throws
            // InvalidCastException here.
            rewriter.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
