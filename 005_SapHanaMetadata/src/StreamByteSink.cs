namespace SapHana.Metadata
{
	/// <summary>
	/// Sends an encoder's output to a stream and, when one is given, on to the echo sink too (an
	/// archive component's progress event). Closing closes the stream unless ha(false) said not to.
	/// </summary>
	internal sealed class StreamByteSink : IByteSink
	{
		private readonly ContentStream target;
		private readonly IByteSink echo;
		private bool closeTarget = true;

		public StreamByteSink(ContentStream target, IByteSink echo)
		{
			this.target = target;
			this.echo = echo;
		}

		public void WriteData(byte[] buffer, int offset, int count)
		{
			if (target != null)
			{
				target.Write(buffer, offset, count);
			}
			if (echo != null)
			{
				echo.WriteData(buffer, offset, count);
			}
		}

		public void hY(byte value)
		{
			WriteData(new byte[] { value }, 0, 1);
		}

		public void Vk()
		{
			if (target != null)
			{
				target.Flush();
			}
		}

		public void Vo()
		{
			if (target != null && closeTarget)
			{
				target.Close();
			}
		}

		public void ha(bool closeTarget)
		{
			this.closeTarget = closeTarget;
		}
	}
}
