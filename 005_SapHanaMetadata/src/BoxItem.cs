/*
 * Holds the fields of one stored file, folder or file version, each set by its own setter and most
 * read by a getter; Ip copies all fields from another item. String setters turn null into an empty
 * string, so string getters never return null. A getter and a setter of the same name may touch
 * different fields, so check each pair.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// A file, folder or file version of the Box client. Each value has its own setter and getter
	/// name; Ip copies another item.
	/// </summary>
	internal sealed class BoxItem
	{
		/// <summary>
		/// String fields start empty and the bool and number fields start at false and 0, so a new
		/// item never reads back a null.
		/// </summary>
		private string contentCreated = "";
		private string contentModified = "";
		/// <summary>
		/// createdBy, modifiedBy, sharedLinkUrl, sharedLinkAccess, sharedLinkPassword and trashedAt
		/// have setters but no getter here; Ip carries them to another item.
		/// </summary>
		private string createdBy = "";
		private string created = "";
		private string description = "";
		private string etag = "";
		private string expires = "";
		private string sha1 = "";
		private string versionId = "";
		private string id = "";
		private string modifiedBy = "";
		private string modified = "";
		private string name = "";
		private string owner = "";
		private string parentId = "";
		private string purged = "";
		private string sharedLinkUrl = "";
		/// <summary>
		/// sharedLinkAccess, syncState and type are plain ints with no range check, so any value
		/// set comes back unchanged.
		/// </summary>
		private int sharedLinkAccess;
		private bool sharedLinkCanDownload;
		private string sharedLinkDownloadUrl = "";
		private string sharedLinkExpiration = "";
		private bool sharedLinkPassword;
		private long size;
		private int syncState;
		private string tags = "";
		private bool trashed;
		private string trashedAt = "";
		private int type;

		/// <summary>
		/// Sets contentCreated, which W() returns; e() without an argument reads id instead.
		/// </summary>
		public void e(string value)
		{
			contentCreated = value ?? "";
		}

		public string W()
		{
			return contentCreated;
		}

		public void G(string value)
		{
			contentModified = value ?? "";
		}

		public string B()
		{
			return contentModified;
		}

		public void s(string value)
		{
			createdBy = value ?? "";
		}

		/// <summary>
		/// Sets created, which F() reads; the W() overload returns contentCreated.
		/// </summary>
		public void W(string value)
		{
			created = value ?? "";
		}

		public string F()
		{
			return created;
		}

		public void D(string value)
		{
			description = value ?? "";
		}

		public string y()
		{
			return description;
		}

		public void K(string value)
		{
			etag = value ?? "";
		}

		public string H()
		{
			return etag;
		}

		/// <summary>
		/// Sets expires, which t() reads; H() without an argument returns etag.
		/// </summary>
		public void H(string value)
		{
			expires = value ?? "";
		}

		public string t()
		{
			return expires;
		}

		public void v(string value)
		{
			sha1 = value ?? "";
		}

		public string C()
		{
			return sha1;
		}

		public void Iv(string value)
		{
			versionId = value ?? "";
		}

		public string WB()
		{
			return versionId;
		}

		public void J(string value)
		{
			id = value ?? "";
		}

		/// <summary>
		/// Returns id, which J sets; e(string) writes contentCreated.
		/// </summary>
		public string e()
		{
			return id;
		}

		public void z(string value)
		{
			modifiedBy = value ?? "";
		}

		public void Ie(string value)
		{
			modified = value ?? "";
		}

		public string n()
		{
			return modified;
		}

		public void II(string value)
		{
			name = value ?? "";
		}

		public string u()
		{
			return name;
		}

		public void IG(string value)
		{
			owner = value ?? "";
		}

		public string WM()
		{
			return owner;
		}

		public void Ib(string value)
		{
			parentId = value ?? "";
		}

		public string Wv()
		{
			return parentId;
		}

		public void Is(string value)
		{
			purged = value ?? "";
		}

		public string WW()
		{
			return purged;
		}

		public void IT(string value)
		{
			sharedLinkUrl = value ?? "";
		}

		public void Ia(int value)
		{
			sharedLinkAccess = value;
		}

		public void Il(bool value)
		{
			sharedLinkCanDownload = value;
		}

		public bool Wj()
		{
			return sharedLinkCanDownload;
		}

		public void IU(string value)
		{
			sharedLinkDownloadUrl = value ?? "";
		}

		public string WF()
		{
			return sharedLinkDownloadUrl;
		}

		public void IW(string value)
		{
			sharedLinkExpiration = value ?? "";
		}

		public string WQ()
		{
			return sharedLinkExpiration;
		}

		public void ID(bool value)
		{
			sharedLinkPassword = value;
		}

		/// <summary>
		/// size is a long, so byte counts beyond the int range are kept.
		/// </summary>
		public void IN(long value)
		{
			size = value;
		}

		public long Wy()
		{
			return size;
		}

		public void If(int value)
		{
			syncState = value;
		}

		public int WH()
		{
			return syncState;
		}

		public void IK(string value)
		{
			tags = value ?? "";
		}

		public string Wo()
		{
			return tags;
		}

		public void IQ(bool value)
		{
			trashed = value;
		}

		public bool Wt()
		{
			return trashed;
		}

		public void IH(string value)
		{
			trashedAt = value ?? "";
		}

		public void Ir(int value)
		{
			type = value;
		}

		public int WC()
		{
			return type;
		}

		/// <summary>Takes every value of another item.</summary>
		public void Ip(BoxItem other)
		{
			// Copies all 28 fields one by one, so afterwards this item reads the same as other.
			// other must not be null, because its fields are read directly. Strings are immutable,
			// so sharing them still leaves the two items independent.
			contentCreated = other.contentCreated;
			contentModified = other.contentModified;
			createdBy = other.createdBy;
			created = other.created;
			description = other.description;
			etag = other.etag;
			expires = other.expires;
			sha1 = other.sha1;
			versionId = other.versionId;
			id = other.id;
			modifiedBy = other.modifiedBy;
			modified = other.modified;
			name = other.name;
			owner = other.owner;
			parentId = other.parentId;
			purged = other.purged;
			sharedLinkUrl = other.sharedLinkUrl;
			sharedLinkAccess = other.sharedLinkAccess;
			sharedLinkCanDownload = other.sharedLinkCanDownload;
			sharedLinkDownloadUrl = other.sharedLinkDownloadUrl;
			sharedLinkExpiration = other.sharedLinkExpiration;
			sharedLinkPassword = other.sharedLinkPassword;
			size = other.size;
			syncState = other.syncState;
			tags = other.tags;
			trashed = other.trashed;
			trashedAt = other.trashedAt;
			type = other.type;
		}
	}
}
