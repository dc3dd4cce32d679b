/*
 * Runs CriteriaNotVisitor over a SqlParser built on the statement, for statements that
 * NormalizationStepBase.u accepts; the pipeline adds it when the CriteriaWithNot option is
 * enabled.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CriteriaNotNormalizer : NormalizationStepBase
    {
        public CriteriaNotNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.CriteriaWithNot,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            SqlParser parser = new SqlParser(statement);
            try
            {
                // Exceptions from the parser or the visitor are added to K rather than propagated,
                // which lets the remaining steps run.
                new CriteriaNotVisitor().Modify(parser);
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
