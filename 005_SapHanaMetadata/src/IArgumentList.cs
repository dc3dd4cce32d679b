using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// One row of argument values with its start and end index; ArgumentList implements it. The end
	/// index doubles as the row counter of a group.
	/// </summary>
	internal interface IArgumentList : IEnumerable<IValue>
	{
		IValue Mr(int index);
		int Count { get; }
		void Insert(int index, IValue value);
		void RemoveAt(int index);
		int GetStartIndex();
		int GetEndIndex();
		void SetEndIndex(int index);
		IArgumentList Clone();
		int GetInstanceId();
	}
}
