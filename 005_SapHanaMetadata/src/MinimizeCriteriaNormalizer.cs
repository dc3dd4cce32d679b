/*
 * Takes one of two paths: statements accepted by NormalizationStepBase.u go through
 * MinimizeCriteriaVisitor, and statements accepted by NormalizationStepBase.v go through an
 * InSubqueryPruner.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class MinimizeCriteriaNormalizer : NormalizationStepBase
    {
        public MinimizeCriteriaNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.MinimizeCriteria,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            // u is tested first, so a statement that both u and v accept takes only the visitor
            // path.
            if(NormalizationStepBase.u(statement))
            {
                try
                {
                    new MinimizeCriteriaVisitor().Modify(new SqlParser(statement));
                }
                catch(Exception e)
                {
                    this.K.Add(e);
                }
            }
            else if(NormalizationStepBase.v(statement))
            {
                // Unlike the visitor path, this path has no try block around the pruner.
                InSubqueryPruner pruner = new InSubqueryPruner(null,this.K);
                pruner.Run(statement,this.L);
            }
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement);
        }
    }
}
