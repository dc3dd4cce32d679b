/*
 * Runs OperationExpressionVisitor over a SqlParser built on the statement, for query and update
 * statements.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class OperationExpressionNormalizer : NormalizationStepBase
    {
        public OperationExpressionNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.OperationExpression,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            try
            {
                // Exceptions from parsing or visiting are added to K instead of propagating.
                new OperationExpressionVisitor().Modify(new SqlParser(statement));
            }
            catch(Exception e)
            {
                this.K.Add(e);
            }
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            // Unlike most steps here, this test is a type check and does not call u, so update
            // statements qualify as well.
            return statement is SqlQueryStatement || (statement is SqlUpdateStatement);
        }
    }
}
