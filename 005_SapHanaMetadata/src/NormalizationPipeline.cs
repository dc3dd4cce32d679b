/*
 * Builds an ordered list of normalization steps from a NormalizationOption and passes one
 * statement object through each in turn. Normalize first rebuilds the list through AddSteps, which
 * checks the option's flags in a fixed order and calls AddStep for each one enabled. AddStep maps
 * each NormalizationOptions value to a new step object that shares this pipeline's metadata and
 * error list. The steps then run in list order, so each sees the statement as the earlier steps
 * left it. When NormalizationLog.v is true, the statement is written to the console before the
 * first step, after every step and at the end.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    sealed class NormalizationPipeline
    {
        /// <summary>
        /// Read by AddSteps at the start of each Normalize call; its flags decide which steps exist
        /// and, through the order of the checks, their run order.
        /// </summary>
        private readonly NormalizationOption option;
        /// <summary>
        /// The list the caller supplied, handed to every step's constructor, so each step adds any
        /// exceptions it records to this one collection.
        /// </summary>
        private readonly IList<Exception> errors;
        /// <summary>
        /// Passed to every step created in AddStep except DummyTableStep, which receives only the
        /// error list.
        /// </summary>
        private readonly IDataMetadata metadata;
        [ThreadStatic]
        private static int normalizationCount;
        /// <summary>
        /// This initial empty list is never run, because Normalize replaces it before adding steps.
        /// </summary>
        private ItemList3<NormalizationStepBase> steps = new ItemList3<NormalizationStepBase>();
        public NormalizationPipeline(NormalizationOption option, IDataMetadata metadata, IList<Exception> errors)
        {
            this.option = option;
            this.errors = errors;
            this.metadata = metadata;
        }
        /// <summary>
        /// Steps are rebuilt from the options on every call, so a second call on the same instance
        /// runs the same steps as the first.
        /// </summary>
        public void Normalize(SqlStatement statement)
        {
            // Starting from a fresh list matters: otherwise AddSteps would append to the previous
            // call's steps and each step would run twice on the second call.
            this.steps = new ItemList3<NormalizationStepBase>();
            this.AddSteps(this.option);
            int count = 0;
            // This value is used only inside the console messages below.
            long threadId = StringUtil.P();
            if(NormalizationLog.v)
            {
                // Example: on a thread's third logged run the static value goes from 2 to 3 and
                // the header reads "normalization 3". When logging is off, count stays 0 and the
                // static value is left as it was.
                count = normalizationCount;
                count++;
                normalizationCount = count;
                Console.Out.WriteLine("***** Entering normalization " + count + " (Thread Id: " + threadId + ") *****");
                Console.Out.WriteLine(statement.ToString());
            }
            // The using block disposes the enumerator even if a step throws out of the loop.
            using(CollectionEnumerator<NormalizationStepBase> enumerator = this.steps.i())
            {
                while(enumerator.MoveNext())
                {
                    NormalizationStepBase step = enumerator.Current;
                    // Every step receives the same statement object, so order matters: a step sees
                    // the results of all earlier steps. There is no try block here, so whether a
                    // step's failure ends the loop depends on what O lets through.
                    step.O(statement);
                    if(NormalizationLog.v)
                    {
                        // Printing after each step shows the combined effect so far, labelled with
                        // step.v() and this run's number.
                        Console.Out.WriteLine("***** After <" + step.v() + ">  (Normalization: " + count + "; Thread Id: " + threadId + ") *****");
                        Console.Out.WriteLine(statement.ToString());
                    }
                }
            }
            if(NormalizationLog.v)
            {
                // The trailing \r\n adds a blank line that separates this run from the next run's
                // header.
                Console.Out.WriteLine("***** Exiting normalization " + count + " (Thread Id: " + threadId + ") *****\r\n");
            }
        }
        /// <summary>
        /// The order of these checks is the order in which the steps run.
        /// </summary>
        private void AddSteps(NormalizationOption option)
        {
            // Only one implicit-join step can be added, chosen in the order comma, natural, cross,
            // inner; if both natural and cross are enabled, for example, only ImplicitNaturalJoin
            // is added.
            if(option.NormalizeImplicitCommaJoin())
            {
                this.AddStep(NormalizationOptions.ImplicitCommaJoin);
            }
            else if(option.NormalizeImplicitNaturalJoin())
            {
                this.AddStep(NormalizationOptions.ImplicitNaturalJoin);
            }
            else if(option.NormalizeImplicitCrossJoin())
            {
                this.AddStep(NormalizationOptions.ImplicitCrossJoin);
            }
            else if(option.NormalizeImplicitInnerJoin())
            {
                this.AddStep(NormalizationOptions.ImplicitInnerJoin);
            }
            // From here on each flag is checked on its own, so any combination of the following
            // steps can be added.
            if(option.NormalizeConcatFlatten())
            {
                this.AddStep(NormalizationOptions.ConcatFlatten);
            }
            if(option.NormalizeOperationExpression())
            {
                this.AddStep(NormalizationOptions.OperationExpression);
            }
            if(option.NormalizeAnonymousAlias())
            {
                this.AddStep(NormalizationOptions.AnonymousAlias);
            }
            if(option.NormalizeExpandAsterisk())
            {
                this.AddStep(NormalizationOptions.ExpandAsterisk);
            }
            // The flag named NestedQueryTableName adds the step keyed by
            // AppendNestedQueryTableName.
            if(option.NormalizeNestedQueryTableName())
            {
                this.AddStep(NormalizationOptions.AppendNestedQueryTableName);
            }
            if(option.NormalizeRightJoin())
            {
                this.AddStep(NormalizationOptions.RightJoin);
            }
            if(option.NormalizeNestedJoin())
            {
                this.AddStep(NormalizationOptions.NestedJoin);
            }
            if(option.NormalizeEquiInnerJoin())
            {
                this.AddStep(NormalizationOptions.EquiInnerJoin);
            }
            // This flag is checked again further down, so when it is set a
            // RemoveDistinctIfUniqueStep is added at both positions: before StrExprOrderBy and
            // after TableExprWithQuery.
            if(option.NormalizeRemoveDistinctIfColumnUnique())
            {
                this.AddStep(NormalizationOptions.RemoveDistinctIfColumnUnique);
            }
            if(option.NormalizeStrExprOrderBy())
            {
                this.AddStep(NormalizationOptions.StrExprOrderBy);
            }
            // The subquery-criteria step is added before both semi/anti-join steps, and the EXISTS
            // variant comes before the IN variant.
            if(option.NormalizeCriteriaWithSubQuery())
            {
                this.AddStep(NormalizationOptions.CriteriaWithSubQuery);
            }
            if(option.NormalizedSemiAntiJoinEXISTS())
            {
                this.AddStep(NormalizationOptions.SemiAntiJoinEXISTS);
            }
            if(option.NormalizedSemiAntiJoinIN())
            {
                this.AddStep(NormalizationOptions.SemiAntiJoinIN);
            }
            if(option.NormalizeFormulaAlias())
            {
                this.AddStep(NormalizationOptions.FormulaAlias);
            }
            if(option.NormalizeTableExprWithQuery())
            {
                this.AddStep(NormalizationOptions.TableExprWithQuery);
            }
            if(option.NormalizeRemoveDistinctIfColumnUnique())
            {
                this.AddStep(NormalizationOptions.RemoveDistinctIfColumnUnique);
            }
            if(option.NormalizeConstantColumn())
            {
                this.AddStep(NormalizationOptions.ConstantColumn);
            }
            if(option.NormalizeDistinct())
            {
                this.AddStep(NormalizationOptions.Distinct);
            }
            // The four alias-replacement flags are independent, so when both the ReplaceAlias and
            // ReplaceByAlias forms of a clause are set, both steps run, ReplaceAlias first.
            if(option.NormalizeReplaceAliasInGroupBy())
            {
                this.AddStep(NormalizationOptions.ReplaceAliasInGroupBy);
            }
            if(option.NormalizeReplaceAliasInOrderBy())
            {
                this.AddStep(NormalizationOptions.ReplaceAliasInOrderBy);
            }
            if(option.NormalizeReplaceByAliasInGroupBy())
            {
                this.AddStep(NormalizationOptions.ReplaceByAliasInGroupBy);
            }
            if(option.NormalizeReplaceByAliasInOrderBy())
            {
                this.AddStep(NormalizationOptions.ReplaceByAliasInOrderBy);
            }
            if(option.NormalizeCountDistinct())
            {
                this.AddStep(NormalizationOptions.Count_Distinct);
            }
            if(option.NormalizeCriteriaInJoin())
            {
                this.AddStep(NormalizationOptions.CriteriaInJoin);
            }
            if(option.NormalizePredictTrue())
            {
                this.AddStep(NormalizationOptions.PredictTrue);
            }
            // The criteria steps follow this order when enabled: CriteriaWithNot,
            // ReplaceCaseWithNotIn, Criteria, CombineCriteria, MinimizeCriteria.
            if(option.NormalizeCriteriaWithNot())
            {
                this.AddStep(NormalizationOptions.CriteriaWithNot);
            }
            if(option.NormalizeReplaceCaseWithNotIn())
            {
                this.AddStep(NormalizationOptions.ReplaceCaseWithNotIn);
            }
            if(option.NormalizeCriteria())
            {
                this.AddStep(NormalizationOptions.Criteria);
            }
            if(option.NormalizeCombineCriteria())
            {
                this.AddStep(NormalizationOptions.CombineCriteria);
            }
            if(option.NormalizeMinimizeCriteria())
            {
                this.AddStep(NormalizationOptions.MinimizeCriteria);
            }
            if(option.NormalizeWrapSubExpr())
            {
                this.AddStep(NormalizationOptions.WrapSubExpr);
            }
            // The FixUniqueAlias step is placed before the UniqueAlias step, so UniqueAlias sees
            // any aliases FixUniqueAlias has renamed.
            if(option.NormalizeFixUniqueAlias())
            {
                this.AddStep(NormalizationOptions.FixUniqueAlias);
            }
            if(option.NormalizeUniqueAlias())
            {
                this.AddStep(NormalizationOptions.UniqueAlias);
            }
            // Both function-substitution flags can be set together; the step using
            // FunctionRegistry.U then runs before the one using FunctionRegistry.K.
            if(option.NormalizedFunctionSubstitute())
            {
                this.AddStep(NormalizationOptions.FunctionSubstitute);
            }
            if(option.NormalizedCoreFunctionSubstitute())
            {
                this.AddStep(NormalizationOptions.CoreFunctionSubstitute);
            }
            if(option.NormalizeDummyTable())
            {
                this.AddStep(NormalizationOptions.DummyTable);
            }
            if(option.NormalizeResolveObjectNames())
            {
                this.AddStep(NormalizationOptions.ResolveObjectNames);
            }
            // The flag named ResolveSingleTableNames adds the step keyed by AnnotateTableName.
            if(option.NormalizeResolveSingleTableNames())
            {
                this.AddStep(NormalizationOptions.AnnotateTableName);
            }
            if(option.NormalizeEmptyGroupBy())
            {
                this.AddStep(NormalizationOptions.EmptyGroupBy);
            }
            if(option.NormalizeFullOuterJoin())
            {
                this.AddStep(NormalizationOptions.FullOuterJoin);
            }
            if(option.NormalizeResolveTableAlias())
            {
                this.AddStep(NormalizationOptions.ResolveTableAlias);
            }
            if(option.NormalizeReplaceAliasInProjection())
            {
                this.AddStep(NormalizationOptions.ReplaceAliasInProjection);
            }
            // When enabled, this is the last step in the list.
            if(option.NormalizeReplaceOrLogicalOperatorWithInClause())
            {
                this.AddStep(NormalizationOptions.ReplaceOrLogicalOperatorWithInClause);
            }
        }
        /// <summary>
        /// Creates one new step for the given option and appends it; the switch has no default, so
        /// a value without a case adds nothing. Every value that AddSteps passes has a case.
        /// </summary>
        private void AddStep(NormalizationOptions option)
        {
            switch(option)
            {
                // All four implicit-join options map to one class, and the option is passed on so
                // that its Transform can choose the join type.
                case NormalizationOptions.ImplicitCommaJoin:
                case NormalizationOptions.ImplicitNaturalJoin:
                case NormalizationOptions.ImplicitCrossJoin:
                case NormalizationOptions.ImplicitInnerJoin:
                    {
                        this.steps.Add(new ImplicitJoinNormalizer(option,this.metadata,this.errors));
                    }
                    break;
                // The option is passed on here as well, because TableExprQueryNormalizer takes its
                // option from the caller.
                case NormalizationOptions.TableExprWithQuery:
                    {
                        this.steps.Add(new TableExprQueryNormalizer(option,this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.CriteriaWithSubQuery:
                    {
                        this.steps.Add(new CriteriaSubQueryNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.CriteriaWithNot:
                    {
                        this.steps.Add(new CriteriaNotNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ReplaceCaseWithNotIn:
                    {
                        this.steps.Add(new CaseToNotInNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.Criteria:
                    {
                        this.steps.Add(new CriteriaNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ResolveTableAlias:
                    {
                        this.steps.Add(new TableAliasResolver(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.FixUniqueAlias:
                    {
                        this.steps.Add(new UniqueAliasFixer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.UniqueAlias:
                    {
                        this.steps.Add(new UniqueAliasNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.CriteriaInJoin:
                    {
                        this.steps.Add(new CriteriaInJoinNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.OperationExpression:
                    {
                        this.steps.Add(new OperationExpressionNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.AppendNestedQueryTableName:
                    {
                        this.steps.Add(new NestedQueryTableNameNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.RightJoin:
                    {
                        this.steps.Add(new RightJoinNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.CombineCriteria:
                    {
                        this.steps.Add(new CombineCriteriaNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.MinimizeCriteria:
                    {
                        this.steps.Add(new MinimizeCriteriaNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ConstantColumn:
                    {
                        this.steps.Add(new ConstantColumnNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.EmptyGroupBy:
                    {
                        this.steps.Add(new EmptyGroupByNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.FormulaAlias:
                    {
                        this.steps.Add(new FormulaAliasNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.NestedJoin:
                    {
                        this.steps.Add(new NestedJoinNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.Distinct:
                    {
                        this.steps.Add(new DistinctNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.Count_Distinct:
                    {
                        this.steps.Add(new CountDistinctNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.PredictTrue:
                    {
                        this.steps.Add(new PredictTrueNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.EquiInnerJoin:
                    {
                        this.steps.Add(new EquiInnerJoinNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.FullOuterJoin:
                    {
                        this.steps.Add(new FullOuterJoinStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.SemiAntiJoinIN:
                    {
                        this.steps.Add(new SemiAntiJoinInNormalizer(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.SemiAntiJoinEXISTS:
                    {
                        this.steps.Add(new SemiAntiJoinExistsNormalizer(this.metadata,this.errors));
                    }
                    break;
                // Both substitution options build a FunctionSubstitutionNormalizer; they differ
                // only in the option and in the registry argument, U here and K for the core
                // variant.
                case NormalizationOptions.FunctionSubstitute:
                    {
                        this.steps.Add(new FunctionSubstitutionNormalizer(NormalizationOptions.FunctionSubstitute,this.metadata,this.errors,FunctionRegistry.U));
                    }
                    break;
                case NormalizationOptions.CoreFunctionSubstitute:
                    {
                        this.steps.Add(new FunctionSubstitutionNormalizer(NormalizationOptions.CoreFunctionSubstitute,this.metadata,this.errors,FunctionRegistry.K));
                    }
                    break;
                case NormalizationOptions.RemoveDistinctIfColumnUnique:
                    {
                        this.steps.Add(new RemoveDistinctIfUniqueStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.StrExprOrderBy:
                    {
                        this.steps.Add(new StrExprOrderByStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.WrapSubExpr:
                    {
                        this.steps.Add(new WrapSubExpressionStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ConcatFlatten:
                    {
                        this.steps.Add(new ConcatFlattenStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ExpandAsterisk:
                    {
                        this.steps.Add(new ExpandAsteriskStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.AnonymousAlias:
                    {
                        this.steps.Add(new AnonymousAliasStep(this.metadata,this.errors));
                    }
                    break;
                // Group-by and order-by share one class; the option passed tells the step which
                // clause it is for.
                case NormalizationOptions.ReplaceAliasInGroupBy:
                case NormalizationOptions.ReplaceAliasInOrderBy:
                    {
                        this.steps.Add(new ReplaceAliasInClauseStep(this.metadata,this.errors,option));
                    }
                    break;
                // Same pattern as above: one class for both clauses, told apart by the option
                // passed.
                case NormalizationOptions.ReplaceByAliasInGroupBy:
                case NormalizationOptions.ReplaceByAliasInOrderBy:
                    {
                        this.steps.Add(new ReplaceByAliasInClauseStep(this.metadata,this.errors,option));
                    }
                    break;
                // The only step created without metadata.
                case NormalizationOptions.DummyTable:
                    {
                        this.steps.Add(new DummyTableStep(this.errors));
                    }
                    break;
                case NormalizationOptions.ResolveObjectNames:
                    {
                        this.steps.Add(new ResolveObjectNamesStep(this.metadata,this.errors));
                    }
                    break;
                // Reached through the ResolveSingleTableNames flag in AddSteps.
                case NormalizationOptions.AnnotateTableName:
                    {
                        this.steps.Add(new AnnotateTableNameStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ReplaceAliasInProjection:
                    {
                        this.steps.Add(new ReplaceAliasInProjectionStep(this.metadata,this.errors));
                    }
                    break;
                case NormalizationOptions.ReplaceOrLogicalOperatorWithInClause:
                    {
                        this.steps.Add(new ReplaceOrWithInStep(this.metadata,this.errors));
                    }
                    break;
            }
        }
    }
}
