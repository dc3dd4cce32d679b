using System;

using SapHana.Metadata;

namespace SapHana.Metadata {

	/// <summary>
	/// Relays gunzip progress to the owning archive component.
	/// </summary>
	internal sealed class CompressProgressRelay : ProgressSinkBaseAlt, IProgressSink {

		/// <summary>Delegate to fire progress callback to</summary>
		internal ICompressProgress target;

		public CompressProgressRelay(ICompressProgress a) {
			target = a;
		}

		/// <summary>
		/// Forwards the progress to the target.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="c"></param>
		/// <param name="e"></param>
		public void ReportProgress(byte[] a, string b, long c, int e) {
			// A null target drops the progress report and does not throw.
			if (target != null) {
				// Only the byte count and file count are passed on. The data and name are ignored.
				target.OnCompressProgress(c, e);
			}
		}

		/// <summary>
		/// Ignore
		/// </summary>
		public void OnNames(string[] a, bool[] b) {}

		/// <summary>
		/// Ignore
		/// </summary>
		public void OnEntry(string a, int b, int c, string e, bool[] f) {}

		/// <summary>
		/// Ignore
		/// </summary>
		public void OnPrompt(int a, bool[] b) {}

		/// <summary>
		/// Ignore
		/// </summary>
		public void OnStatus(int a) {}
	}

}
