/*
 * Runs JoinTableRewriter over a statement as the AnnotateTableName normalization step.
 * IsApplicable admits statements that pass u or v or are SqlXsertStatement, never when L is null,
 * and Transform passes L to Run.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Fills in missing catalog and schema of the tables from the metadata's defaults (JoinTableRewriter).</summary>
	sealed class AnnotateTableNameStep : NormalizationStepBase
	{
		public AnnotateTableNameStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.AnnotateTableName, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			new JoinTableRewriter(null, this.K).Run(statement, this.L);
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return this.L != null && (NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement) || statement is SqlXsertStatement);
		}
	}
}
