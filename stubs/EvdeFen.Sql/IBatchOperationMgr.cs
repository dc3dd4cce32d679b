// Stand-in for outside engine code (EvdeFen.Sql): collects statements and runs them as one batch.
// Interface only.
using System;

namespace EvdeFen.Sql
{
	internal interface IBatchOperationMgr
	{
		void AddBatch(IDataStatement statement, SqlParser parser);
		void AddBatch(IDataStatement statement, SqlParser parser, QueryParameterCollection parameters);
		void ClearBatch();
		int[] ExecuteBatch();
		int GetBatchAffectedRows(int index);
		Exception GetBatchError(int index);
		int GetBatchCount();
	}
}
