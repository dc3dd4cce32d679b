using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>The key enumerator of KeyValueMap (aSY: more keys left, aSa: the next key).</summary>
	internal class KeyEnumerator : AttributeEnumerator
	{
		public KeyEnumerator(IEnumerable keys) : base(keys)
		{
		}
	}
}
