/*
 * Sealed class with no state and only an empty public constructor.
 */
namespace SapHana.Metadata
{
	internal sealed class HeaderLeaf
	  {
	   public HeaderLeaf() {
	}
	}
}
