using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Gives a SELECT without FROM clause the server's one-row table: SELECT 1 becomes SELECT 1 FROM DUMMY; in every query.</summary>
	sealed class DummyTableStep : NormalizationStepBase
	{
		private const string DummyTable = "DUMMY";

		public DummyTableStep(IList<Exception> errors) : base(NormalizationOptions.DummyTable, null, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					if (s is SqlSelectStatement && s.GetTable() == null)
					{
						s.SetTable(SqlTable.CreateBuilder(null, null, DummyTable).Build());
					}
				});
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}
	}
}
