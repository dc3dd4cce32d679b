using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// The parts of a URL: y the scheme, u the host, e the port (the scheme's default when none is
	/// written) and G the host with the port when one is written. A text that is not an absolute
	/// URL is refused with an exception.
	/// </summary>
	internal sealed class UrlParts
	{
		private readonly Uri uri;

		public UrlParts(string url)
		{
			if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out uri))
			{
				throw new UriFormatException("Invalid URL: " + url);
			}
		}

		public string y()
		{
			return uri.Scheme;
		}

		public string u()
		{
			return uri.Host;
		}

		public int e()
		{
			return uri.Port;
		}

		public string G()
		{
			return uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
		}
	}
}
