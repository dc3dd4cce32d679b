/*
 * Converts joins with an ImplicitJoinBuilder whose join type depends on the option given at
 * construction; the pipeline creates this class for all four of the ImplicitCommaJoin,
 * ImplicitNaturalJoin, ImplicitCrossJoin and ImplicitInnerJoin options.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class ImplicitJoinNormalizer : NormalizationStepBase
    {
        public ImplicitJoinNormalizer(NormalizationOptions option, IDataMetadata metadata, IList<Exception> errors) : base(option,metadata,errors)
        {
        }
        protected internal override void Transform(SqlStatement statement)
        {
            ImplicitJoinBuilder builder = null;
            // f holds the constructor's option; the CROSS case passes null as the builder's first
            // argument, while the other three cases pass a new JoinOperand.
            if(NormalizationOptions.ImplicitCrossJoin == this.f)
            {
                builder = new ImplicitJoinBuilder(null,this.K,JoinType.CROSS);
            }
            else if(NormalizationOptions.ImplicitNaturalJoin == this.f)
            {
                builder = new ImplicitJoinBuilder(new JoinOperand(null,this.K),this.K,JoinType.NATURAL);
            }
            else if(NormalizationOptions.ImplicitCommaJoin == this.f)
            {
                builder = new ImplicitJoinBuilder(new JoinOperand(null,this.K),this.K,JoinType.COMMA);
            }
            else if(NormalizationOptions.ImplicitInnerJoin == this.f)
            {
                builder = new ImplicitJoinBuilder(new JoinOperand(null,this.K),this.K,JoinType.INNER);
            }
            // With any other option, builder stays null and the statement is left unchanged.
            if(builder == null)
            {
                return ;
            }
            builder.Run((SqlQueryStatement)statement,this.L);
        }
        protected internal override bool IsApplicable(SqlStatement statement)
        {
            return NormalizationStepBase.u(statement);
        }
    }
}
