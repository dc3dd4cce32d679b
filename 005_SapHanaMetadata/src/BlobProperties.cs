/*
 * Holds the properties of one blob as plain values, each with its own setter and getter method.
 * String values start as "" and their setters store "" for null, so a string getter never returns
 * null. H puts every value back to its starting state, so an instance can be filled again for
 * another blob.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// The properties of a blob of the blob storage client, as read from a listing or from the headers
	/// of a blob. Each value has its own setter and getter name; H clears them all.
	/// </summary>
	internal sealed class BlobProperties
	{
		/// <summary>
		/// The string fields start as "", and the numeric and flag fields start at zero and false.
		/// </summary>
		private string accessTier = "";
		private string accessTierChanged = "";
		private bool accessTierInferred;
		private string archiveStatus = "";
		private string cacheControl = "";
		private string container = "";
		private string contentDisposition = "";
		private string contentEncoding = "";
		private string contentLanguage = "";
		private long contentLength;
		private string contentMd5 = "";
		private string contentType = "";
		private string created = "";
		private string etag = "";
		private bool leased;
		private bool leaseInfinite;
		private int leaseState;
		private string lastModified = "";
		private string name = "";
		private string snapshot = "";
		private int blobType;
		private long sequenceNumber;
		private int retentionDaysLeft;
		private bool deleted;
		private string deletedTime = "";

		/// <summary>
		/// Setter and getter names do not pair by letter: K(string) stores the access tier while
		/// K() reads the archive status. Likewise C(string) stores the cache control while C()
		/// reads the access-tier-changed value.
		/// </summary>
		public void K(string value)
		{
			accessTier = value ?? "";
		}

		public string L()
		{
			return accessTier;
		}

		public void P(string value)
		{
			accessTierChanged = value ?? "";
		}

		public string C()
		{
			return accessTierChanged;
		}

		public void W(bool value)
		{
			accessTierInferred = value;
		}

		public bool e()
		{
			return accessTierInferred;
		}

		public void G(string value)
		{
			archiveStatus = value ?? "";
		}

		public string K()
		{
			return archiveStatus;
		}

		public void C(string value)
		{
			cacheControl = value ?? "";
		}

		public string O()
		{
			return cacheControl;
		}

		/// <summary>
		/// O(string) stores the content disposition while O() reads the cache control, so check
		/// each field's own pair before calling by name.
		/// </summary>
		public void m(string value)
		{
			container = value ?? "";
		}

		public string t()
		{
			return container;
		}

		public void O(string value)
		{
			contentDisposition = value ?? "";
		}

		public string B()
		{
			return contentDisposition;
		}

		/// <summary>
		/// J(string) stores the content encoding and J() reads the content language; B(string)
		/// stores the language and B() reads the disposition.
		/// </summary>
		public void J(string value)
		{
			contentEncoding = value ?? "";
		}

		public string y()
		{
			return contentEncoding;
		}

		public void B(string value)
		{
			contentLanguage = value ?? "";
		}

		public string J()
		{
			return contentLanguage;
		}

		/// <summary>
		/// The content length is a long, so sizes beyond the int range are kept.
		/// </summary>
		public void v(long value)
		{
			contentLength = value;
		}

		public long A()
		{
			return contentLength;
		}

		public void z(string value)
		{
			contentMd5 = value ?? "";
		}

		public string m()
		{
			return contentMd5;
		}

		public void KU(string value)
		{
			contentType = value ?? "";
		}

		public string D()
		{
			return contentType;
		}

		public void KK(string value)
		{
			created = value ?? "";
		}

		public string SH()
		{
			return created;
		}

		public void Ka(string value)
		{
			etag = value ?? "";
		}

		public string SL()
		{
			return etag;
		}

		/// <summary>
		/// The lease flag, the lease state and the blob type are stored as given, with no check of
		/// their range.
		/// </summary>
		public void KP(bool value)
		{
			leased = value;
		}

		public bool SC()
		{
			return leased;
		}

		public void KW(bool value)
		{
			leaseInfinite = value;
		}

		public void KG(int value)
		{
			leaseState = value;
		}

		public int Se()
		{
			return leaseState;
		}

		public void KE(string value)
		{
			lastModified = value ?? "";
		}

		public string SO()
		{
			return lastModified;
		}

		public void Km(string value)
		{
			name = value ?? "";
		}

		public string St()
		{
			return name;
		}

		public void Kf(string value)
		{
			snapshot = value ?? "";
		}

		public string SB()
		{
			return snapshot;
		}

		public void Kd(int value)
		{
			blobType = value;
		}

		public int SA()
		{
			return blobType;
		}

		public void Kr(long value)
		{
			sequenceNumber = value;
		}

		public void KC(int value)
		{
			retentionDaysLeft = value;
		}

		public int SK()
		{
			return retentionDaysLeft;
		}

		/// <summary>
		/// The deleted flag and the deleted time are set separately, and setting one does not
		/// change the other.
		/// </summary>
		public void KO(bool value)
		{
			deleted = value;
		}

		public bool Sy()
		{
			return deleted;
		}

		public void Kl(string value)
		{
			deletedTime = value ?? "";
		}

		public string SJ()
		{
			return deletedTime;
		}

		/// <summary>Clears every value.</summary>
		public void H()
		{
			// Each value goes back to the default its field declaration gives, so a cleared
			// instance matches a new one.
			accessTier = "";
			accessTierChanged = "";
			accessTierInferred = false;
			archiveStatus = "";
			cacheControl = "";
			container = "";
			contentDisposition = "";
			contentEncoding = "";
			contentLanguage = "";
			contentLength = 0;
			contentMd5 = "";
			contentType = "";
			created = "";
			etag = "";
			leased = false;
			leaseInfinite = false;
			leaseState = 0;
			lastModified = "";
			name = "";
			snapshot = "";
			blobType = 0;
			sequenceNumber = 0;
			retentionDaysLeft = 0;
			deleted = false;
			deletedTime = "";
		}
	}
}
