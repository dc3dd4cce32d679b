/*
 * Decides whether it applies by visiting the statement with a DistinctDetector, then rewrites it
 * through a SubQueryWrapper around a DistinctStep that uses a DistinctQueryFactory, all built with
 * the same K.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class DistinctNormalizer : NormalizationStepBase
    {
        public DistinctNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.Distinct,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            SubQueryWrapper wrapper = new SubQueryWrapper(new DistinctStep(new DistinctQueryFactory(null,this.K),this.K),this.K,true);
            wrapper.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            DistinctDetector detector = new DistinctDetector();
            try
            {
                statement.Accept(detector);
            }
            catch(Exception e)
            {
                // A failed visit is added to K, and detector.n() is still what decides the result.
                this.K.Add(e);
            }
            return detector.n();
        }
    }
}
