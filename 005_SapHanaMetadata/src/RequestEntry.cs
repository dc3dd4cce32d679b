/*
 * Request part whose string form comes from a RequestFormatter built with this entry and its
 * Attempts count, which starts at 1.
 */
namespace SapHana.Metadata {
    internal class RequestEntry : RequestPart {
        internal int Attempts = 1;

        internal RequestEntry() {
        }

        public override string ToString() {
            return new RequestFormatter(this, this.Attempts).ToString();
        }
    }
}
