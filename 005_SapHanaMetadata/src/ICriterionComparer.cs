using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>Orders criteria (IExecutionContext.cf); Criterion.CriterionComparer is the one in use.</summary>
	internal interface ICriterionComparer : IComparer<Criterion>
	{
	}
}
