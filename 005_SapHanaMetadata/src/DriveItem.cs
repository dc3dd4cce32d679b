/*
 * Holds the metadata of one file or folder as private fields behind setter and getter methods.
 * Every string field starts as "" and each string setter turns null into "", so string getters
 * never return null. Numeric and boolean fields start at 0 and false.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// A file or folder of the Google Drive client. Each value has its own setter and getter name.
	/// K keeps whether the file may be copied by readers; P reads it back as
	/// copyRequiresWriterPermission.
	/// </summary>
	internal sealed class DriveItem
	{
		/// <summary>
		/// False by default, so P() returns true until K(true) is called.
		/// </summary>
		private bool copyable;
		private string created = "";
		private string description = "";
		private string extension = "";
		private string iconLink = "";
		private string id = "";
		private string md5 = "";
		private string mimeType = "";
		private int kind;
		private string modified = "";
		private string name = "";
		private string originalName = "";
		private string ownerName = "";
		private string ownerEmail = "";
		private string parents = "";
		private string driveId = "";
		private string resourceKey = "";
		private long size;
		private bool starred;
		private bool trashed;
		private bool viewed;
		private string webViewLink = "";

		public void K(bool value)
		{
			copyable = value;
		}

		/// <summary>
		/// Inverted on read: K(true) makes P() false and K(false) makes it true.
		/// </summary>
		public bool P()
		{
			return !copyable;
		}

		/// <summary>
		/// Overloads pair by argument list, not by field: P(string) stores the creation value while
		/// P() reads the copy flag, and i() reads what P(string) stored.
		/// </summary>
		public void P(string value)
		{
			created = value ?? "";
		}

		public string i()
		{
			return created;
		}

		public void i(string value)
		{
			description = value ?? "";
		}

		public string B()
		{
			return description;
		}

		public void B(string value)
		{
			extension = value ?? "";
		}

		public string D()
		{
			return extension;
		}

		public void D(string value)
		{
			iconLink = value ?? "";
		}

		public string F()
		{
			return iconLink;
		}

		public void F(string value)
		{
			id = value ?? "";
		}

		public string C()
		{
			return id;
		}

		public void C(string value)
		{
			md5 = value ?? "";
		}

		public string Ph()
		{
			return md5;
		}

		/// <summary>
		/// W, y and PK are the only overload pairs whose setter and getter touch the same field.
		/// </summary>
		public void W(string value)
		{
			mimeType = value ?? "";
		}

		public string W()
		{
			return mimeType;
		}

		public void Pa(int value)
		{
			kind = value;
		}

		public int PD()
		{
			return kind;
		}

		public void y(string value)
		{
			modified = value ?? "";
		}

		public string y()
		{
			return modified;
		}

		public void PK(string value)
		{
			name = value ?? "";
		}

		public string PK()
		{
			return name;
		}

		/// <summary>
		/// PP(string) writes originalName, but PP() returns parents, the value PB(string) stores.
		/// </summary>
		public void PP(string value)
		{
			originalName = value ?? "";
		}

		/// <summary>
		/// PM(string) writes ownerName, but PM() returns resourceKey, the value Ph(string) stores.
		/// </summary>
		public void PM(string value)
		{
			ownerName = value ?? "";
		}

		public void Pi(string value)
		{
			ownerEmail = value ?? "";
		}

		public void PB(string value)
		{
			parents = value ?? "";
		}

		public string PP()
		{
			return parents;
		}

		public void PF(string value)
		{
			driveId = value ?? "";
		}

		public void Ph(string value)
		{
			resourceKey = value ?? "";
		}

		public string PM()
		{
			return resourceKey;
		}

		/// <summary>
		/// PE(long) writes size, which Pi() returns; PE() returns trashed.
		/// </summary>
		public void PE(long value)
		{
			size = value;
		}

		public long Pi()
		{
			return size;
		}

		/// <summary>
		/// PD(bool) writes starred, which PB() returns; PD() returns kind.
		/// </summary>
		public void PD(bool value)
		{
			starred = value;
		}

		public bool PB()
		{
			return starred;
		}

		public void PV(bool value)
		{
			trashed = value;
		}

		public bool PE()
		{
			return trashed;
		}

		public void PC(bool value)
		{
			viewed = value;
		}

		public void Pl(string value)
		{
			webViewLink = value ?? "";
		}
	}
}
