/*
 * Runs CaseToNotInVisitor over a SqlParser built on the statement, for statements that
 * NormalizationStepBase.u accepts; the pipeline adds this step when its options request
 * ReplaceCaseWithNotIn.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CaseToNotInNormalizer : NormalizationStepBase
    {
        public CaseToNotInNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ReplaceCaseWithNotIn,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            SqlParser parser = new SqlParser(statement);
            try
            {
                // Any exception from parsing or the visitor goes into K instead of leaving
                // Transform, so later steps still get the statement.
                new CaseToNotInVisitor().Modify(parser);
            }
            catch(Exception e)
            {
                this.K.Add(e);
            }
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
