/*
 * Holds one entry's values as plain fields, set and read through separate short-named methods. SB
 * overwrites all fourteen fields from another entry.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// A file or folder entry of the Dropbox client. Each value has its own setter and getter name;
	/// SB copies another entry.
	/// </summary>
	internal sealed class EntryMetadata
	{
		private bool deleted;
		private int type;
		/// <summary>
		/// String fields start empty, and their setters store "" for null, so their getters never
		/// return null.
		/// </summary>
		private string name = "";
		private string path = "";
		private string id = "";
		private int permission;
		private string sharedFolderId = "";
		private string parentSharedFolderId = "";
		private string clientModified = "";
		private string exportAs = "";
		private string contentHash = "";
		private string serverModified = "";
		private string revision = "";
		/// <summary>
		/// size and the int fields type and permission start at 0 and are stored as given, with no
		/// range check.
		/// </summary>
		private long size;

		/// <summary>
		/// The names do not pair up: B(bool) sets deleted while B() reads serverModified, and e()
		/// reads deleted while e(string) sets parentSharedFolderId.
		/// </summary>
		public void B(bool value)
		{
			deleted = value;
		}

		public bool e()
		{
			return deleted;
		}

		public void Sq(int value)
		{
			type = value;
		}

		public int SL()
		{
			return type;
		}

		public void m(string value)
		{
			name = value ?? "";
		}

		public string y()
		{
			return name;
		}

		public void H(string value)
		{
			path = value ?? "";
		}

		public string A()
		{
			return path;
		}

		public void J(string value)
		{
			id = value ?? "";
		}

		public string t()
		{
			return id;
		}

		public void i(int value)
		{
			permission = value;
		}

		public int L()
		{
			return permission;
		}

		public void X(string value)
		{
			sharedFolderId = value ?? "";
		}

		public void e(string value)
		{
			parentSharedFolderId = value ?? "";
		}

		public void q(string value)
		{
			clientModified = value ?? "";
		}

		public void u(string value)
		{
			exportAs = value ?? "";
		}

		public string K()
		{
			return exportAs;
		}

		public void W(string value)
		{
			contentHash = value ?? "";
		}

		public string O()
		{
			return contentHash;
		}

		public void v(string value)
		{
			serverModified = value ?? "";
		}

		public string B()
		{
			return serverModified;
		}

		public void A(string value)
		{
			revision = value ?? "";
		}

		public string m()
		{
			return revision;
		}

		public void Si(long value)
		{
			size = value;
		}

		public long SH()
		{
			return size;
		}

		/// <summary>Takes every value of another item.</summary>
		public void SB(EntryMetadata other)
		{
			// Copies field by field; strings are immutable, so the two entries share nothing that
			// one could change for the other.
			deleted = other.deleted;
			type = other.type;
			name = other.name;
			path = other.path;
			id = other.id;
			permission = other.permission;
			sharedFolderId = other.sharedFolderId;
			parentSharedFolderId = other.parentSharedFolderId;
			clientModified = other.clientModified;
			exportAs = other.exportAs;
			contentHash = other.contentHash;
			serverModified = other.serverModified;
			revision = other.revision;
			size = other.size;
		}
	}
}
