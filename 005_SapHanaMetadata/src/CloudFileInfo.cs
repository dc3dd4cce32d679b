/*
 * Holds the values of one cloud storage file in private fields; every string setter turns null
 * into an empty string, so its getter never returns null, while the long values are stored as
 * given.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// A file of the cloud storage client. Each value has its own setter and getter name.
	/// </summary>
	internal sealed class CloudFileInfo
	{
		private string bucketId = "";
		private string contentType = "";
		private long uploaded;
		private string fileId = "";
		private string action = "";
		private string md5 = "";
		private long modified;
		private string fileName = "";
		private string sha1 = "";
		private long length;

		/// <summary>
		/// This overload sets the bucket id, but the parameterless i() returns the content type;
		/// overloads of one name do not pair up by value.
		/// </summary>
		public void i(string value)
		{
			bucketId = value ?? "";
		}

		public string P()
		{
			return bucketId;
		}

		public void q(string value)
		{
			contentType = value ?? "";
		}

		public string i()
		{
			return contentType;
		}

		public void B(long value)
		{
			uploaded = value;
		}

		public long B()
		{
			return uploaded;
		}

		public void u(string value)
		{
			fileId = value ?? "";
		}

		public string D()
		{
			return fileId;
		}

		/// <summary>
		/// W(value) sets the action, which y() returns; the parameterless W() returns the file
		/// name.
		/// </summary>
		public void W(string value)
		{
			action = value ?? "";
		}

		public string y()
		{
			return action;
		}

		public void J(string value)
		{
			md5 = value ?? "";
		}

		public void v(long value)
		{
			modified = value;
		}

		public long C()
		{
			return modified;
		}

		public void m(string value)
		{
			fileName = value ?? "";
		}

		public string W()
		{
			return fileName;
		}

		public void e(string value)
		{
			sha1 = value ?? "";
		}

		public string F()
		{
			return sha1;
		}

		public void H(long value)
		{
			length = value;
		}

		public long PK()
		{
			return length;
		}
	}
}
