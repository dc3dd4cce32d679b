using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Completes table names that lack catalog or schema from the tables and views the metadata finds (TableQualifier).</summary>
	sealed class ResolveObjectNamesStep : NormalizationStepBase
	{
		public ResolveObjectNamesStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ResolveObjectNames, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			new TableQualifier(null, this.K).Run(statement, this.L);
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return this.L != null && (NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement) || statement is SqlXsertStatement);
		}
	}
}
