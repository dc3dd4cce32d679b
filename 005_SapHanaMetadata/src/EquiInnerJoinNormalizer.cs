using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns joins without an ON condition into equi-joins: the WHERE equalities that link a joined
	/// table with the tables before it become its ON condition, and a CROSS join becomes an INNER
	/// join (the work of JoinOperand); in every query of the statement.
	/// </summary>
	sealed class EquiInnerJoinNormalizer : NormalizationStepBase
	{
		public EquiInnerJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.EquiInnerJoin, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			new SubQueryWrapper(new JoinOperand(null, this.K), this.K, true).Run(statement, this.L);
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}
	}
}
