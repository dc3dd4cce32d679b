using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// One step of the NormalizationPipeline: f is the option the step stands for, L the database
	/// metadata and K the list the step adds its errors to. O runs the step when it applies.
	/// </summary>
	internal abstract class NormalizationStepBase
	{
		protected internal readonly NormalizationOptions f;
		protected internal readonly IDataMetadata L;
		protected internal readonly IList<Exception> K;

		protected NormalizationStepBase(NormalizationOptions option, IDataMetadata metadata, IList<Exception> errors)
		{
			this.f = option;
			this.L = metadata;
			this.K = errors;
		}

		protected internal abstract void Transform(SqlStatement statement);

		protected internal abstract bool IsApplicable(SqlStatement statement);

		public void O(SqlStatement statement)
		{
			if (this.IsApplicable(statement))
			{
				this.Transform(statement);
			}
		}

		/// <summary>The step's name in the trace.</summary>
		public string v()
		{
			return this.f.ToString();
		}

		/// <summary>A query: SELECT or a set operation.</summary>
		public static bool u(SqlStatement statement)
		{
			return statement is SqlQueryStatement;
		}

		/// <summary>A statement that filters the rows it changes: UPDATE or DELETE.</summary>
		public static bool v(SqlStatement statement)
		{
			return statement is SqlUpdateStatement || statement is SqlDeleteStatement;
		}
	}
}
