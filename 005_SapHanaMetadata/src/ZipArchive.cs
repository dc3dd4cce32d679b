using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The 7z component. PrepareOperation reads the entries of the archive (hfd, or her), an
	/// extraction marks the selected entries and decodes their folders when it finishes, through
	/// ArchiveUpdateCallback; Compress packs the entries into a new archive through
	/// StreamUpdateCallback. GetArchiveComment is the password, GetDefaultCompression the method
	/// (0 LZMA, 1 BZip2, 2 Delta filter, 3 Copy, 4 Deflate, 5 LZMA2), GetCompressHeaders and
	/// GetEncryptHeaders how the header is written, GetEnableFilter whether executables get the
	/// x86 filter. D and i(total) are the bytes to do.
	/// </summary>
	internal sealed class ZipArchive : ArchiveBase
	{
		private string password = "";
		private int defaultCompression;
		private bool compressHeaders = true;
		private bool encryptHeaders;
		private bool enableFilter;
		private string tempPath = "";
		private ArchiveExtractor extractor;
		private ArchiveStream archiveStream;
		private ArchiveUpdateCallback updater;

		public ZipArchive(object owner) : base(owner)
		{
		}

		public string GetArchiveComment() { return password; }
		public int GetDefaultCompression() { return defaultCompression; }
		public bool GetCompressHeaders() { return compressHeaders; }
		public bool GetEncryptHeaders() { return encryptHeaders; }
		public bool GetEnableFilter() { return enableFilter; }
		public long D() { return hfc; }
		public void i(long total) { hfc = total; }

		protected internal override void AddNewEntry()
		{
			r.Add(new ZipEntry());
		}

		protected internal override string GetProperty(ArgumentReader option)
		{
			if (option.L("Password"))
			{
				if (option.J())
				{
					return password;
				}
				password = option.G();
			}
			else if (option.L("CompressionMethod"))
			{
				if (option.J())
				{
					return defaultCompression.ToString();
				}
				defaultCompression = option.H();
			}
			else if (option.L("CompressHeaders"))
			{
				if (option.J())
				{
					return compressHeaders.ToString();
				}
				compressHeaders = option.A();
			}
			else if (option.L("EncryptHeaders"))
			{
				if (option.J())
				{
					return encryptHeaders.ToString();
				}
				encryptHeaders = option.A();
			}
			else if (option.L("EnableFilter"))
			{
				if (option.J())
				{
					return enableFilter.ToString();
				}
				enableFilter = option.A();
			}
			else if (option.L("TempPath"))
			{
				if (option.J())
				{
					return tempPath;
				}
				tempPath = option.G();
			}
			else
			{
				return base.GetProperty(option);
			}
			return "";
		}

		/// <summary>
		/// The overwrite check before an entry is written to pathHolder[0]: an existing file is
		/// kept unless overwriting is on.
		/// </summary>
		public bool v(string[] pathHolder, int index, bool isDirectory)
		{
			return isDirectory || !File.Exists(pathHolder[0]) || IsOverwrite();
		}

		/// <summary>
		/// Extracted bytes of an entry, to the progress event (without data unless it is asked
		/// for).
		/// </summary>
		public void WriteEntryData(int index, byte[] data, int start, int count)
		{
			u(Slice(data, start, count), count, ((EntryBase)r[index]).F(), hfb);
		}

		/// <summary>
		/// Archive bytes being written, to the progress event.
		/// </summary>
		public void WriteData(byte[] data, int start, int count)
		{
			u(Slice(data, start, count), count, hfd, hfb);
		}

		private static byte[] Slice(byte[] data, int start, int count)
		{
			if (data == null)
			{
				return null;
			}
			byte[] chunk = new byte[count];
			Buffer.BlockCopy(data, start, chunk, 0, count);
			return chunk;
		}

		/// <summary>
		/// The data of an entry to be packed: its stream, or else the file it names.
		/// </summary>
		public ContentStream OpenEntryStream(int index)
		{
			EntryBase entry = (EntryBase)r[index];
			if (entry.PC() != null)
			{
				return entry.PC();
			}
			return new FileContentStream(entry.PK());
		}

		private ArchiveStream OpenArchiveStream()
		{
			if (her != null)
			{
				return new ArchiveStream(her);
			}
			if (hfd.Length == 0)
			{
				i(119, "A valid archive filename must be specified.");
			}
			return new ArchiveStream(hfd, "r");
		}

		public override void PrepareOperation()
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			O = 1;
			try
			{
				Cleanup();
				archiveStream = OpenArchiveStream();
				extractor = new ArchiveExtractor();
				extractor.Open(archiveStream, password);
				r.Clear();
				for (int index = 0; index < extractor.GetFileCount(); index++)
				{
					FileTimeInfo file = extractor.GetFile(index);
					ZipEntry entry = new ZipEntry();
					string name = file.IsDirectory && !file.Name.EndsWith("/", StringComparison.Ordinal) ? file.Name + "/" : file.Name;
					entry.P(RQ(name));
					entry.X(Ro(name));
					entry.s(file.Size);
					entry.n(file.HasData() ? -1L : 0L);
					entry.R(file.Attributes);
					entry.K(file.HasCrc ? file.ItemIndex & 0xFFFFFFFFL : 0L);
					if (file.LastWriteTime != 0L)
					{
						entry.C(DateConverter.y(FileTimeInfo.FromFileTime(file.LastWriteTime)));
					}
					r.Add(entry);
				}
			}
			catch (Exception ex)
			{
				r.Clear();
				H();
				R(ex);
			}
		}

		protected internal override void InitializeExtraction()
		{
			if (extractor == null)
			{
				PrepareOperation();
			}
			updater = new ArchiveUpdateCallback(this);
		}

		protected internal override void ExtractEntryAt(int index)
		{
			updater.SetUpdateFlag(index, true);
		}

		/// <summary>
		/// Decodes the folders that hold a marked entry, then writes the marked empty entries.
		/// </summary>
		protected internal override void FinalizeExtraction()
		{
			updater.ComputeOffsets();
			extractor.ExtractFolders(updater, tempPath, archiveStream);
			for (int index = 0; index < extractor.GetFileCount(); index++)
			{
				if (updater.NeedsUpdate(index) && !extractor.GetFile(index).HasData())
				{
					extractor.ExtractFile(updater, index);
				}
			}
			updater = null;
		}

		public override void Cleanup()
		{
			if (archiveStream != null)
			{
				archiveStream.O();
				archiveStream = null;
			}
			extractor = null;
		}

		/// <summary>
		/// Packs the selected entries into the archive: to heq when set, to the progress event
		/// when the data goes there, else to the file hfd.
		/// </summary>
		public void Compress()
		{
			if (!ValidateAll())
			{
				return;
			}
			O = 2;
			StreamUpdateCallback callback = new StreamUpdateCallback(this);
			FileAccessor file = null;
			ArchiveSession session;
			try
			{
				if (heq != null)
				{
					session = new ArchiveSession(heq, callback, password);
				}
				else if (hfa && hfd.Length == 0)
				{
					session = new ArchiveSession(callback, password);
				}
				else
				{
					if (File.Exists(hfd))
					{
						File.Delete(hfd);
					}
					file = new FileAccessor(new FileHandle(hfd), "rw");
					session = new ArchiveSession(file, callback, password);
				}
				session.Finish();
				for (int index = 0; index < r.Count && !hen; index++)
				{
					if (!entrySkipped[index])
					{
						continue;
					}
					EntryBase entry = (EntryBase)r[index];
					bool isDirectory = entry.PC() == null && DirectoryExists(entry.PK());
					long size = isDirectory ? 0L : entry.PP();
					long modified = entry.PC() == null && File.Exists(entry.PK()) ? File.GetLastWriteTime(entry.PK()).Ticks : entry.D();
					session.AddFile(callback, isDirectory, index, entry.F(), entry.i(), entry.PC(), size, modified);
					Qz(index);
				}
				if (!hen)
				{
					session.WriteArchive();
				}
				if (heq == null || p)
				{
					session.Close();
				}
			}
			catch (Exception ex)
			{
				if (file != null)
				{
					try
					{
						file.G();
					}
					catch (IOException)
					{
					}
				}
				O = 0;
				R(ex);
			}
			O = 0;
		}
	}
}
