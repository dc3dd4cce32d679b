namespace SapHana.Metadata
{
	/// <summary>
	/// An XMPP address, user@domain/resource. Full gives all present parts, Bare leaves the
	/// resource out. A text without '@' is a domain, unless a default domain is given: then it is
	/// the user name on that domain.
	/// </summary>
	internal sealed class Jid
	{
		public string User = "";
		public string Domain = "";
		public string Resource = "";

		public Jid(string jid)
		{
			Parse(jid, "");
		}

		public Jid(string jid, string defaultDomain)
		{
			Parse(jid, defaultDomain ?? "");
		}

		public Jid(string user, string domain, string resource)
		{
			Set(user, domain, resource);
		}

		private void Parse(string jid, string defaultDomain)
		{
			Clear();
			if (jid == null) return;
			int slash = jid.IndexOf('/');
			string address = slash < 0 ? jid : jid.Substring(0, slash);
			Resource = slash < 0 ? "" : jid.Substring(slash + 1);
			int at = address.IndexOf('@');
			if (at >= 0)
			{
				User = address.Substring(0, at);
				Domain = address.Substring(at + 1);
			}
			else if (defaultDomain.Length > 0)
			{
				User = address;
				Domain = defaultDomain;
			}
			else
			{
				Domain = address;
			}
		}

		/// <summary>Sets the parts; a user given as user@domain/resource fills the parts left empty.</summary>
		public void Set(string user, string domain, string resource)
		{
			Parse(user != null && user.IndexOf('@') >= 0 ? user : null, "");
			if (user != null && user.IndexOf('@') < 0) User = user;
			if (!string.IsNullOrEmpty(domain)) Domain = domain;
			if (!string.IsNullOrEmpty(resource)) Resource = resource;
		}

		public void Clear()
		{
			User = "";
			Domain = "";
			Resource = "";
		}

		public string Bare
		{
			get { return User.Length > 0 ? User + "@" + Domain : Domain; }
		}

		public string Full
		{
			get { return Resource.Length > 0 ? Bare + "/" + Resource : Bare; }
		}

		public override string ToString()
		{
			return Full;
		}
	}
}
