/*
 * Holds metadata for one archive entry. It converts between millisecond counts measured from the
 * later DateTime in GetEpochOffset and 100-nanosecond ticks measured from the earlier one.
 */
using System;

namespace SapHana.Metadata
{
	internal sealed class FileTimeInfo
	{
		public string Name = "";
		public bool IsEmptyStream;
		public int Attributes;
		public bool IsDirectory;
		public long Size;
		public int ItemIndex;
		public bool HasCrc;
		public bool HasAttributes;
		public ContentStream Content;
		public long CreationTime;
		public int Crc;
		public long LastWriteTime;
		public long LastAccessTime;
		public long PackPosition;
		public long SizeOnDisk;
		private static long epochOffset;
		/// <summary>
		/// Only entries that are not directories and have a positive size count as having data.
		/// </summary>
		public bool HasData()
		{
			return !this.IsDirectory && this.Size > 0L;
		}
		/// <summary>
		/// Adds the offset between the two epochs, then scales milliseconds to 100 ns ticks
		/// (x10000). FromFileTime reverses this, and its integer division drops any sub-millisecond
		/// ticks.
		/// </summary>
		public static long ToFileTime(long milliseconds)
		{
			long num = FileTimeInfo.GetEpochOffset();
			return (milliseconds + num) * 10000L;
		}
		public static long FromFileTime(long fileTime)
		{
			long num = FileTimeInfo.GetEpochOffset();
			return fileTime / 10000L - num;
		}
		/// <summary>
		/// The offset is computed on first use and cached, with zero meaning it has not been
		/// computed yet.
		/// </summary>
		private static long GetEpochOffset()
		{
			if (FileTimeInfo.epochOffset == 0L)
			{
				int num = 1;
				DateTime dateTime = new DateTime(1970, num, 1);
				DateTime dateTime2 = new DateTime(1601, num, 1);
				FileTimeInfo.epochOffset = (long)(dateTime - dateTime2).TotalMilliseconds;
			}
			return FileTimeInfo.epochOffset;
		}
	}
}
