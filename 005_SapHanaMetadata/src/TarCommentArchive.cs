using SapHana.Metadata;

namespace SapHana.Metadata {
	/// <summary>
	/// An archive component that holds a file comment.
	/// </summary>
	internal sealed class TarCommentArchive : ComponentBase, IByteSink {

		/// <summary>
		/// Holds the comment for compression.
		/// </summary>
		private string fileComment = "";

		/// <summary>
		/// Used for overwrite checking.
		/// </summary>
		private string fileName = "";

		private CommentSettings hew;

		/// <summary>
		/// Dummy array for an OutputStream.
		/// </summary>
		private byte[] buffer = ConnectionContext.h;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a"></param>
		/// <param name="c"></param>
		public TarCommentArchive(object a, object c) : base(c) {
			if (a is CommentSettings) {
				hew = (CommentSettings)a;
			}
		}

		/// <summary>
		/// Coded to WriteToProgressEvent that we actually wrote the bytes.
		/// </summary>
		/// <param name="a">The data.</param>
		/// <param name="c">The offset.</param>
		/// <param name="l">The length.</param>
		public void WriteData(byte[] a, int c, int l) {
			// Only the length is passed on, so the offset c is not used.
			u(a, l, hfd, hfb);
		}

		/// <summary>
		/// Sets the file name.
		/// </summary>
		/// <param name="a">The name to set.</param>
		public void SetName(string a) {
			// Renaming is refused only while O is 2. Other states allow it.
			if (base.O == 2) {
				i(125, "Component is busy.");
			}
			fileName = Ro(a);
		}

		protected internal override string GetProperty(ArgumentReader a) {
			if (a.L("writetoprogressevent")) {
				if (a.J()) {
					return vv() + "";
				}

				QR(a.A());
				return "";
			} else if (a.L("FileComment")) {
				if (a.J()) {
					// This returns the stored comment as it is, and it is empty until one is set.
					return fileComment;
				}

				fileComment = a.G();
				return "";
			}
			return base.GetProperty(a);
		}

		protected internal  override void Reset() {}

	}

}
