using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>Orders the column operands of criteria (IExecutionContext.cw); ColumnNode.ColumnComparer is the one in use.</summary>
	internal interface IColumnNodeComparer : IComparer<ColumnNode>
	{
	}
}
