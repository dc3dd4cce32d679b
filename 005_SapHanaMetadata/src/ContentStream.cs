#pragma warning disable 1591

namespace SapHana.Metadata
{


using System;

	/// <summary>
	/// Base for every stage of the encoding pipeline. Each stage wraps the previous one and
	/// produces its output as it is read.
	/// </summary>
	[Obsolete("This class will be made package-private in a feature version.")]
    public abstract class ContentStream : xuL
	{
		/// <summary>
		/// Returns the number of bytes that can be read right now, as reported by the implementing
		/// stage.
		/// </summary>
		public override int Available() { return 0; }

		/// <summary>
		/// Returns the next byte, or -1 when the input is exhausted. Wrappers such as LoggingStream
		/// rely on -1 as the end marker.
		/// </summary>
		public override int ReadByte() { byte[] one = new byte[1]; return Read(one, 0, 1) > 0 ? one[0] : -1; }

		/// <summary>
		/// Reads as many bytes as possible from the input and stores them in the user-provided buffer.
		/// </summary>
		/// @param array The buffer to which the bytes will be copied.
		/// @param offset The offset from which to begin copying the bytes from the array.
		/// @param length The maximum number of bytes to copy into the array.
		/// @return The number of bytes that were actually read from the input connection.
		public override int Read(byte[] array, int offset, int length) { throw new NotSupportedException(GetType().Name + " cannot be read."); }

		/// <summary>
		/// Closing a wrapping stage is expected to close the stage it wraps.
		/// </summary>
		public override void Close() { base.Close(); }
	}

}
