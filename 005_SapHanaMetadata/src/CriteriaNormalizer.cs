/*
 * Runs CriteriaVisitor over a SqlParser built on the statement, for statements that
 * NormalizationStepBase.u accepts; the pipeline adds it when the Criteria option is enabled.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class CriteriaNormalizer : NormalizationStepBase
    {
        public CriteriaNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.Criteria,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            SqlParser parser = new SqlParser(statement);
            try
            {
                // A failure while parsing or visiting is added to K and not rethrown, so the
                // pipeline continues with the statement as it then stands.
                new CriteriaVisitor().Modify(parser);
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
