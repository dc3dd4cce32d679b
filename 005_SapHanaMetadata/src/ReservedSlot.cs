/*
 * Class with only an empty public constructor and no fields.
 */
using System.Data.Common;

namespace SapHana.Metadata
{
	internal class ReservedSlot
	  {
		public ReservedSlot() {
		}
	}
}
