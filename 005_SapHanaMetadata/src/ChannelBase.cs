using System;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Builds a multipart body from its parts (St): A assembles it in memory (read with SL), J
	/// into the file set with B; SH gives the boundary between the parts; m starts over with no
	/// parts. CreateState makes a new part; a subclass may make its own kind.
	/// </summary>
	internal class ChannelBase
	{
		private readonly ObjectList parts = new ObjectList();
		private string boundary = "";
		private string file = "";
		private byte[] body = new byte[0];

		public ChannelBase(object owner, object context)
		{
			m();
		}

		protected internal virtual ChannelState CreateState()
		{
			return new ChannelState();
		}

		public void m()
		{
			parts.Clear();
			file = "";
			body = new byte[0];
			boundary = "boundary" + Guid.NewGuid().ToString("N");
		}

		public ObjectList St()
		{
			return parts;
		}

		public string SH()
		{
			return boundary;
		}

		public void B(string path)
		{
			file = path ?? "";
		}

		public void A()
		{
			MemoryStream output = new MemoryStream();
			Write(output);
			body = output.ToArray();
		}

		public void J()
		{
			if (file.Length == 0)
			{
				throw new ArchiveException(118, "No file is set for the multipart body.");
			}
			using (FileStream output = new FileStream(file, FileMode.Create, FileAccess.Write))
			{
				Write(output);
			}
		}

		public byte[] SL()
		{
			return body;
		}

		private void Write(Stream output)
		{
			foreach (ChannelState part in parts)
			{
				byte[] start = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
				output.Write(start, 0, start.Length);
				part.WriteTo(output);
				output.Write(ConnectionContext.x, 0, ConnectionContext.x.Length);
			}
			byte[] end = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
			output.Write(end, 0, end.Length);
		}
	}
}
