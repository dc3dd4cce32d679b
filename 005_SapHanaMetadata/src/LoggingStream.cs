/*
 * Wraps a ContentStream so that each byte read through it is also passed to a logger under a fixed
 * label, after one header block is logged at construction. Availability, reads and closing go to
 * the wrapped stream, and data is returned unchanged. Logging happens only when a logger is set
 * and its rp() returns true.
 */
#pragma warning disable 1591

namespace SapHana.Metadata
{


using System;

    sealed class LoggingStream : ContentStream
	{
		ILogger2 logger = null;
		string label = "";
		ContentStream inner;

		public LoggingStream(ContentStream source, ILogger2 log, string name, string headers)
		{
			inner = source;
			logger = log;
			if (name == null)
			{
				name = "";
			}
			label = name;
			LogHeaders(headers);
		}
		
		public override int Available()
		{
			return inner.Available();
		}
		
		public override int ReadByte()
		{
			int value = inner.ReadByte();
			// -1 marks end of input, so it is returned without being logged.
			if (value != -1)
			{
				byte[] buffer = new byte[]{(byte)(value & 255)};
				LogBytes(buffer, 0, 1);
			}
			return value;
		}		
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			count = inner.Read(buffer, offset, count);
			if (count > 0)
			{
				LogBytes(buffer, offset, count);
			}
			return count;
		}		
		
		public override void Close()
		{
			inner.Close();
		}
		
		void LogHeaders(string headers)
		{
			string text = headers;
			if (logger != null && logger.rp())
			{
				if (text == null || text.Length == 0)
				{
					return ;
				}
				// Makes the logged header block end in a blank line: "a\r\n" gets one more "\r\n",
				// and "a" gets two.
				if (!text.EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					if (text.EndsWith("\r\n", StringComparison.Ordinal))
					{
						text += "\r\n";
					}
					else
					{
						text += "\r\n\r\n";
					}
				}
				byte[] bytes = StringUtil2.Rc(text);
				logger.jS(label, bytes, 0, bytes.Length);
			}
		}
		
		void LogBytes(byte[] buffer, int offset, int count)
		{
			if (logger != null && logger.rp())
			{
				logger.jS(label, buffer, offset, count);
			}
		}
	}

}
