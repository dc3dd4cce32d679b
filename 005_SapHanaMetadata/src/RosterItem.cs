using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// One roster (buddy list) entry of an XMPP agent. Two entries are equal when their bare
	/// addresses match, ignoring case, which is how a roster push finds the entry it updates.
	/// </summary>
	internal sealed class RosterItem
	{
		private readonly XmppAgent owner;
		public Jid Jid = new Jid("");
		public string Name = "";
		public string Ask = "";
		public string Nickname = "";
		public int Subscription;
		public string Groups = "";

		public RosterItem(XmppAgent owner)
		{
			this.owner = owner;
		}

		public override bool Equals(object obj)
		{
			RosterItem other = obj as RosterItem;
			return other != null && string.Equals(Jid.Bare, other.Jid.Bare, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Jid.Bare);
		}
	}
}
