/*
 * Uses the platform's NegotiateAuthentication class to run the client side of an NTLM or Negotiate
 * handshake and, once it is done, to unwrap protected data. The protection level comes from the
 * constructor flags and m, but it is copied into the options only when i creates a new context, so
 * a later change reaches only the next fresh exchange. J and W inspect a raw header or token
 * string and touch no context.
 */
using System;
using System.Buffers;
using System.Net;
using System.Net.Security;
using System.Security.Authentication.ExtendedProtection;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// An NTLM or Negotiate exchange done by the platform's security support: i gives the next
	/// token for the server's challenge (none to start), q unwraps data the server protected
	/// with the session key. J tells whether an Authorization value carries the last NTLM message
	/// (type 3), W whether a token is NTLM at all.
	/// </summary>
	internal sealed class NtlmAuth : IDisposable
	{
		/// <summary>
		/// Every NTLM message starts with these eight bytes; Decode accepts only data that begins
		/// with them.
		/// </summary>
		private static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");

		private ProtectionLevel protection;
		private string workstation = Environment.MachineName;
		private NegotiateAuthentication context;

		public NtlmAuth(bool sign, bool seal, bool unused)
		{
			// Seal wins over sign: seal alone or both flags give EncryptAndSign, sign alone gives
			// Sign, and neither gives None.
			protection = seal ? ProtectionLevel.EncryptAndSign : sign ? ProtectionLevel.Sign : ProtectionLevel.None;
		}

		public void v(string name)
		{
			workstation = string.IsNullOrEmpty(name) ? Environment.MachineName : name;
		}

		/// <summary>Whether the exchange asks for integrity protection of the messages.</summary>
		public void m(bool value)
		{
			// Switches only between None and Sign; an EncryptAndSign level from the constructor is
			// kept whatever the value.
			if (value && protection == ProtectionLevel.None)
			{
				protection = ProtectionLevel.Sign;
			}
			else if (!value && protection == ProtectionLevel.Sign)
			{
				protection = ProtectionLevel.None;
			}
		}

		public byte[] i(string package, string user, string domain, string password, string target, byte[] challenge, ChannelBinding binding)
		{
			// A missing or empty challenge starts a new exchange: any earlier context is disposed
			// and a new one is built, so the first call of a handshake must pass no challenge.
			if (challenge == null || challenge.Length == 0 || context == null)
			{
				if (context != null)
				{
					context.Dispose();
				}
				NegotiateAuthenticationClientOptions options = new NegotiateAuthenticationClientOptions();
				options.Package = string.IsNullOrEmpty(package) ? "NTLM" : package;
				options.Credential = string.IsNullOrEmpty(user) ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(user, password, domain);
				// Without an explicit target the name is HOST/ plus the workstation name set by v,
				// which defaults to the machine name.
				options.TargetName = string.IsNullOrEmpty(target) ? "HOST/" + workstation : target;
				options.RequiredProtectionLevel = protection;
				options.Binding = binding;
				context = new NegotiateAuthentication(options);
			}
			NegotiateAuthenticationStatusCode status;
			// An empty challenge is passed as null, which asks for the first token.
			byte[] token = context.GetOutgoingBlob(challenge == null || challenge.Length == 0 ? null : challenge, out status);
			if (token == null && status != NegotiateAuthenticationStatusCode.Completed)
			{
				throw new ArchiveException(161, "Cannot create the " + package + " token: " + status + ".");
			}
			// A completed exchange may have nothing more to send; the caller then gets an empty
			// array, never null.
			return token ?? new byte[0];
		}

		public byte[] q(byte[] data, int offset, bool[] encrypted)
		{
			if (context == null || !context.IsAuthenticated)
			{
				throw new ArchiveException(161, "The security context is not established.");
			}
			ArrayBufferWriter<byte> output = new ArrayBufferWriter<byte>();
			bool wasEncrypted;
			NegotiateAuthenticationStatusCode status = context.Unwrap(new ReadOnlySpan<byte>(data, offset, data.Length - offset), output, out wasEncrypted);
			if (status != NegotiateAuthenticationStatusCode.Completed)
			{
				throw new ArchiveException(161, "Cannot unwrap the data: " + status + ".");
			}
			if (encrypted != null && encrypted.Length > 0)
			{
				encrypted[0] = wasEncrypted;
			}
			return output.WrittenSpan.ToArray();
		}

		public static bool J(string authorization)
		{
			byte[] message = Decode(authorization);
			// Reads the message type from bytes 8 to 11 in the machine's byte order; the 12-byte
			// check keeps that read inside the array.
			return message != null && message.Length >= 12 && BitConverter.ToInt32(message, 8) == 3;
		}

		public static bool W(string token)
		{
			return Decode(token) != null;
		}

		private static byte[] Decode(string value)
		{
			string text = (value ?? "").Trim();
			// Only the text after the last space is decoded, so a value with a scheme word in
			// front and a bare token are both accepted.
			int space = text.LastIndexOf(' ');
			if (space >= 0)
			{
				text = text.Substring(space + 1);
			}
			try
			{
				byte[] message = Convert.FromBase64String(text);
				if (message.Length < Signature.Length)
				{
					return null;
				}
				for (int index = 0; index < Signature.Length; index++)
				{
					if (message[index] != Signature[index])
					{
						return null;
					}
				}
				return message;
			}
			catch (FormatException)
			{
				// Text that is not Base64 counts as not NTLM instead of throwing.
				return null;
			}
		}

		public void Dispose()
		{
			if (context != null)
			{
				context.Dispose();
				context = null;
			}
		}
	}
}
