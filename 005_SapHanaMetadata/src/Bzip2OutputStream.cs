namespace SapHana.Metadata
{
	/// <summary>
	/// Writes bzip2 data to the target stream (and to the sink, when one is given). Closing ends
	/// the bzip2 stream and, unless i(false) said not to, closes the target.
	/// </summary>
	internal sealed class Bzip2OutputStream : ContentStream
	{
		private readonly ContentStream target;
		private readonly Bzip2Encoder encoder;
		private bool closeTarget = true;
		private bool closed;

		public Bzip2OutputStream(ContentStream target, int blockSize, IByteSink sink)
		{
			this.target = target;
			encoder = new Bzip2Encoder(target, blockSize, sink);
		}

		public void i(bool closeTarget)
		{
			this.closeTarget = closeTarget;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			encoder.H(buffer, offset, count);
		}

		public override void WriteByte(int value)
		{
			encoder.v(value);
		}

		public override void Close()
		{
			if (closed)
			{
				return;
			}
			closed = true;
			encoder.q();
			if (target != null)
			{
				target.Flush();
				if (closeTarget)
				{
					target.Close();
				}
			}
		}
	}
}
