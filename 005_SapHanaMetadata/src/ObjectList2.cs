using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A typed list read by position: Mr gets an item, Sl counts them.</summary>
	internal class ObjectList2<T> : List<T>
	{
		public T Mr(int index) { return this[index]; }
		public int Sl() { return this.Count; }
	}
}
