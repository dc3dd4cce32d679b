/*
 * Runs FormulaAliasVisitor over a SqlParser built on the statement, and applies only to query
 * statements that list at least one column.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class FormulaAliasNormalizer : NormalizationStepBase
    {
        public FormulaAliasNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.FormulaAlias,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            try
            {
                // Exceptions from parsing or visiting are added to K and not rethrown.
                new FormulaAliasVisitor().Modify(new SqlParser(statement));
            }
            catch(Exception e)
            {
                this.K.Add(e);
            }
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            if(!(statement is SqlQueryStatement))
            {
                return false;
            }
            // A query whose GetColumns().Size() is 0 is skipped; one column or more makes the step
            // apply.
            return statement.GetColumns().Size() != 0;
        }
    }
}
