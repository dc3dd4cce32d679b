using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Gives subquery and parenthesised-join tables without a usable alias a generated one (AnonymousAliasRewriter).</summary>
	sealed class AnonymousAliasStep : NormalizationStepBase
	{
		public AnonymousAliasStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.AnonymousAlias, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			new AnonymousAliasRewriter(null, this.K).Run(statement, this.L);
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}
	}
}
