using System.Collections.Generic;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// Where the OAuth settings of the connections are kept, by name, for the life of the process:
	/// aYd tells whether a name has a text, aYE reads it, kU writes it; kr takes the name's lock
	/// (waiting at most the given milliseconds, else an error) and aYV lets it go.
	/// </summary>
	internal sealed class OAuthStore
	{
		private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
		private static readonly Dictionary<string, SemaphoreSlim> locks = new Dictionary<string, SemaphoreSlim>();

		public bool aYd(string name)
		{
			lock (texts)
			{
				return texts.ContainsKey(name);
			}
		}

		public string aYE(string name)
		{
			lock (texts)
			{
				string text;
				return texts.TryGetValue(name, out text) ? text : null;
			}
		}

		public void kU(string name, string text)
		{
			lock (texts)
			{
				texts[name] = text ?? "";
			}
		}

		private static SemaphoreSlim LockOf(string name)
		{
			lock (locks)
			{
				SemaphoreSlim gate;
				if (!locks.TryGetValue(name, out gate))
				{
					gate = new SemaphoreSlim(1, 1);
					locks[name] = gate;
				}
				return gate;
			}
		}

		public void kr(string name, int timeout)
		{
			if (!LockOf(name).Wait(timeout <= 0 ? Timeout.Infinite : timeout))
			{
				throw ErrorFactory.i("CredentialsException", "Timed out waiting for the lock of the OAuth settings '{0}'.", new object[] { name });
			}
		}

		public void aYV(string name)
		{
			SemaphoreSlim gate = LockOf(name);
			if (gate.CurrentCount == 0)
			{
				gate.Release();
			}
		}
	}
}
