/*
 * Expression set; ReplaceConstants inlines values of inlinable operands it contains.
 */
using System.Collections.Generic;
namespace SapHana.Metadata
{
	internal class ConditionNodeSet : HashSet<IExpression>
	{
	}
}
