using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes every FULL JOIN as FULL OUTER JOIN (the outer flag set), in every query of the
	/// statement, so the join is rendered in the one form all sources accept.
	/// </summary>
	sealed class FullOuterJoinStep : NormalizationStepBase
	{
		public FullOuterJoinStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.FullOuterJoin, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlSelectStatement select = s as SqlSelectStatement;
					if (select == null || select.GetTables() == null)
					{
						return;
					}
					SqlCollection<SqlTable> tables = select.GetTables();
					for (int i = 0; i < tables.Size(); i++)
					{
						SqlTable head = tables.Get(i);
						for (SqlJoin join = head.GetJoin(); join != null; join = join.GetTable().GetJoin())
						{
							if (join.GetJoinType() == JoinType.FULL && !join.HasOuter())
							{
								head = ConditionRewriter.J(head, join, new SqlJoin(JoinType.FULL, join.GetTable(), join.GetCondition(), join.IsEach(), true));
							}
						}
						tables.Set(i, head);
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
