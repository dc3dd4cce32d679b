using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Lets the links after it reach the queries nested in the statement: before the chain goes on
	/// with the statement itself, the rest of the chain runs on each nested query (subquery
	/// tables, subqueries of the select list, WHERE and HAVING, the two sides of a union), first
	/// on the deepest ones when allLevels is set, else on the first level only.
	/// </summary>
	internal sealed class SubQueryWrapper : NormalizerChainLink
	{
		private readonly bool allLevels;

		public SubQueryWrapper(NormalizerChainLink successor, IList<Exception> errors) : this(successor, errors, false)
		{
		}

		public SubQueryWrapper(NormalizerChainLink successor, IList<Exception> errors, bool allLevels) : base(successor, errors)
		{
			this.allLevels = allLevels;
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlSelectUnionStatement union = statement as SqlSelectUnionStatement;
			List<SqlQueryStatement> nested = union != null
				? new List<SqlQueryStatement> { union.GetLeft(), union.GetRight() }
				: ConditionRewriter.NestedQueries(statement);
			foreach (SqlQueryStatement query in nested)
			{
				if (this.allLevels)
				{
					this.Apply(query, metadata);
				}
				if (this.Successor != null)
				{
					this.Successor.Run(query, metadata);
				}
			}
		}
	}
}
