using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// One tar header: p the name, C the 8-byte mode field, r the size, V the modified time
	/// (milliseconds when written, seconds as read), s the checksum read, h the symbolic link
	/// target, hgv the hard link target, j a folder, hgw a GNU long-name header, H the offset
	/// of the entry's data. K gives the folder mode.
	/// </summary>
	internal sealed class TarHeader
	{
		internal string p = "";
		internal byte[] C = Encoding.ASCII.GetBytes("0000644\0");
		internal long r;
		internal long V;
		internal long s;
		internal string h = "";
		internal string hgv = "";
		internal bool j;
		internal bool hgw;
		internal long H;

		public void K()
		{
			C = Encoding.ASCII.GetBytes("0000755\0");
		}
	}
}
