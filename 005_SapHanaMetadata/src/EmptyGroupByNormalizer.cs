/*
 * Runs EmptyGroupByRewriter on statements accepted by NormalizationStepBase.u whose group-by
 * exists and has exactly one entry.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class EmptyGroupByNormalizer : NormalizationStepBase
    {
        public EmptyGroupByNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.EmptyGroupBy,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            new EmptyGroupByRewriter(null,this.K).Run(statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            // The && chain short-circuits, so the group-by is checked for null before Size is
            // called; a group-by with two entries, for example, returns false.
            return NormalizationStepBase.u(statement) && ((SqlQueryStatement)statement).GetGroupBy() != null && (((SqlQueryStatement)statement).GetGroupBy().Size() == 1);
        }
    }
}
