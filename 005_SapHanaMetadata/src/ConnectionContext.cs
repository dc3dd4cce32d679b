using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Root of the components that share a context object with their owner: SyncRoot is that
	/// object (made here when none is given), the lock the components take and the context they
	/// hand on to the parts they create. h is the empty byte array, x the CRLF line end.
	/// </summary>
	internal abstract class ConnectionContext : MimeBase
	{
		public static readonly byte[] h = new byte[0];

		public static readonly byte[] x = { 13, 10 };

		public const string NewLine = "\r\n";

		/// <summary>The connection mode a new FTP session starts with.</summary>
		public const int DefaultMode = 0;

		/// <summary>Whether only FIPS-approved algorithms are to be used.</summary>
		public static bool hph;

		public readonly object SyncRoot;

		protected ConnectionContext(object context) : base(context)
		{
			SyncRoot = context ?? new object();
		}

		/// <summary>
		/// Whether file names ignore case on this platform.
		/// </summary>
		public static bool m()
		{
			return OperatingSystem.IsWindows() || OperatingSystem.IsMacOS();
		}

		/// <summary>Compares two file names, ignoring case where the platform does (0 when they are the same).</summary>
		public static int v(string first, string second)
		{
			return string.Compare(first, second, m() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// The leading whole number of a header or setting value; 0 when there is none.
		/// </summary>
		public long i(string value)
		{
			TextBuffer text = new TextBuffer();
			text.u(value ?? "");
			return text.H();
		}

		/// <summary>
		/// The name of the product the component belongs to.
		/// </summary>
		public string t()
		{
			return typeof(ConnectionContext).Assembly.GetName().Name;
		}

		/// <summary>
		/// The text encoding set with W, used to turn received bytes into text.
		/// </summary>
		public TextCodec A()
		{
			return new TextCodec(kU());
		}

		/// <summary>Turns bytes into text and back in one named encoding.</summary>
		internal sealed class TextCodec
		{
			private readonly string encodingName;

			public TextCodec(string encodingName)
			{
				this.encodingName = encodingName;
			}

			public string H(byte[] data)
			{
				return data == null ? "" : StringUtil2.KY(data, encodingName);
			}
		}
	}
}
