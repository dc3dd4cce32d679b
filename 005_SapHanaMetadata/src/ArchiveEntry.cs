/*
 * Concrete entry type; Clone returns a shallow memberwise copy.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal sealed class ArchiveEntry : EntryBase {
		public ArchiveEntry() {
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}
}
