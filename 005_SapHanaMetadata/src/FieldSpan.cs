/*
 * Holds a mutable offset and length pair that CreateWriter takes as input.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
	internal sealed class FieldSpan
	{
		public int Offset;
		public int Length;
	}
}
