/*
 * Streams a zip archive entry by entry. VV writes a local header with zero CRC and sizes and sets
 * up encryption. Yh takes plain bytes, updating CRC and length, and sends them either through a
 * CompressionPipeline over this writer or straight to WriteData, which encrypts. WriteRaw then
 * writes to the output and the echo and advances Position. Vx finishes an entry with its MAC and
 * real sizes, either rewriting the header or appending a data descriptor; VI writes the central
 * directory and end records. The setters go before the first VV, and xo comes after VI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a zip archive to a stream (and, when one is given, the same bytes to a sink such as
	/// the component's progress event). Entry data goes through the archive's encoder unless the
	/// entry is stored; it is encrypted with the zip password keys, or with WinZip AES when the
	/// entry has an AES strength. The output cannot seek, so each entry ends with a data
	/// descriptor; ArchiveStreamWriter rewrites the local header instead. An entry VV starts
	/// without a Vx (a folder) is ended by the next VV or by VI.
	/// </summary>
	internal class ArchiveCipherWriter : IArchiveWriter, IByteSink
	{
		private readonly ContentStream output;
		private readonly IByteSink echo;
		private readonly CompressionEncoder encoder;
		private readonly string encoding;
		private readonly List<EntryHeader> written = new List<EntryHeader>();
		private readonly Crc32 crc = new Crc32();
		private readonly AesExtraState aesKeys = new AesExtraState();
		/// <summary>
		/// Added to Position in every offset stored in headers and end records, so those offsets
		/// count from the value given to hb instead of zero.
		/// </summary>
		private long startingOffset;
		private string comment = "";
		private bool forceZip64;
		private EntryHeader current;
		private CompressionPipeline pipeline;
		/// <summary>
		/// At most one of zipKeys and aesCounter is set for an entry; with both null, WriteData
		/// passes bytes through unchanged.
		/// </summary>
		private CryptoKeys zipKeys;
		private AesExtraState.Counter aesCounter;
		private IncrementalHash aesMac;
		/// <summary>
		/// Position just after the local header; at Vx the compressed size is Position minus this,
		/// so it includes the encryption header, the AES salt and verifier and the MAC.
		/// </summary>
		private long dataStart;
		private long uncompressed;

		/// <summary>
		/// Bytes written so far, from the first byte of the archive.
		/// </summary>
		protected long Position;

		protected bool RewriteHeaders;

		public ArchiveCipherWriter(ContentStream output, CompressionEncoder encoder, string encoding, IByteSink echo)
		{
			this.output = output;
			this.encoder = encoder;
			// An empty encoding makes names and comments go through StringUtil2.Rc instead of KN.
			this.encoding = encoding ?? "";
			this.echo = echo;
		}

		public void hb(long offset)
		{
			startingOffset = offset;
		}

		public void VE(bool rewriteHeaders)
		{
			RewriteHeaders = rewriteHeaders;
		}

		public void VZ(string text)
		{
			comment = text ?? "";
		}

		public void Vd(bool zip64)
		{
			forceZip64 = zip64;
		}

		public void Vh(int level)
		{
			// The level reaches the encoder only when it is a StoreEncoder; otherwise the call
			// does nothing.
			if (encoder is StoreEncoder)
			{
				((StoreEncoder)encoder).O(level);
			}
		}

		/// <summary>
		/// Writes bytes to the archive as they are.
		/// </summary>
		protected virtual void WriteRaw(byte[] buffer, int offset, int count)
		{
			if (output != null)
			{
				output.Write(buffer, offset, count);
			}
			if (echo != null)
			{
				echo.WriteData(buffer, offset, count);
			}
			// Position grows even when output is null, so offsets stay right when only the echo
			// receives the bytes.
			Position += count;
		}

		/// <summary>
		/// Writes bytes at an earlier position and comes back; only an output that can seek
		/// does it.
		/// </summary>
		protected virtual bool Rewrite(long position, byte[] data)
		{
			// The base class returns false, so Vx here always falls back to a data descriptor;
			// only an override that can seek rewrites.
			return false;
		}

		private byte[] NameBytes(EntryHeader header)
		{
			string name = header.GetFileName().Replace('\\', '/');
			if (header.IsUtf8())
			{
				return System.Text.Encoding.UTF8.GetBytes(name);
			}
			return encoding.Length > 0 ? StringUtil2.KN(name, encoding) : StringUtil2.Rc(name);
		}

		private bool UsesZip64(EntryHeader header)
		{
			return forceZip64 || header.UsesZip64();
		}

		private int Flags(EntryHeader header)
		{
			int flags = 0;
			if (header.IsEncrypted())
			{
				flags |= 1;
			}
			// Bit 3 (data descriptor) is set unless headers will be rewritten and none was asked
			// for; an encrypted, UTF-8 entry that is streamed gets 1 | 8 | 0x800 = 0x809.
			if (!RewriteHeaders || header.HasDataDescriptor())
			{
				flags |= 8;
			}
			if (header.IsUtf8())
			{
				flags |= 0x800;
			}
			return flags;
		}

		private int StoredMethod(EntryHeader header)
		{
			// Method 99 marks an entry encrypted with AES.
			return header.IsEncrypted() && header.GetAesStrength() > 0 ? 99 : header.GetCompressionMethod();
		}

		private byte[] LocalHeader(EntryHeader header, bool final)
		{
			byte[] name = NameBytes(header);
			byte[] extra = header.GetLocalExtraData() ?? new byte[0];
			bool zip64 = UsesZip64(header);
			// The zip64 extra is 20 bytes: id 1, length 16, then 8-byte uncompressed and
			// compressed sizes.
			byte[] zip64Extra = zip64 ? new byte[20] : new byte[0];
			MemoryStream bytes = new MemoryStream();
			Put(bytes, 0x04034B50, 4);
			Put(bytes, header.GetVersionNeeded(), 2);
			Put(bytes, Flags(header), 2);
			Put(bytes, StoredMethod(header), 2);
			Put(bytes, header.GetDosTime(), 4);
			// VV passes final false, so CRC and sizes are zero there; Vx builds the same header
			// with real values, which has the same length and can overwrite it in place.
			Put(bytes, final ? header.GetCrc32() : 0, 4);
			if (zip64)
			{
				// With zip64 the 32-bit size fields hold 0xFFFFFFFF and the real sizes go in the
				// extra record.
				Put(bytes, 0xFFFFFFFFL, 4);
				Put(bytes, 0xFFFFFFFFL, 4);
			}
			else
			{
				Put(bytes, final ? header.GetCompressedSize() : 0, 4);
				Put(bytes, final ? header.GetUncompressedSize() : 0, 4);
			}
			Put(bytes, name.Length, 2);
			Put(bytes, extra.Length + zip64Extra.Length, 2);
			bytes.Write(name, 0, name.Length);
			if (zip64)
			{
				Put(bytes, 1, 2);
				Put(bytes, 16, 2);
				Put(bytes, final ? header.GetUncompressedSize() : 0, 8);
				Put(bytes, final ? header.GetCompressedSize() : 0, 8);
			}
			bytes.Write(extra, 0, extra.Length);
			return bytes.ToArray();
		}

		private static void Put(MemoryStream bytes, long value, int count)
		{
			for (int index = 0; index < count; index++)
			{
				// Little-endian, low count bytes only: Put(bytes, 0x04034B50, 4) writes 50 4B 03
				// 04.
				bytes.WriteByte((byte)(value >> (8 * index)));
			}
		}

		public void VV(EntryHeader header)
		{
			if (current != null)
			{
				// Starting an entry while one is open finishes that one first.
				Vx();
			}
			current = header;
			crc.i();
			uncompressed = 0;
			// The offset is recorded before the header is written, so it points at the header's
			// signature.
			header.SetLocalHeaderOffset(startingOffset + Position);
			if (header.IsEncrypted() && header.GetAesStrength() > 0)
			{
				// The AES extra data is added before the header is built, so the local header
				// carries it.
				header.AppendAesExtraData();
			}
			byte[] local = LocalHeader(header, false);
			WriteRaw(local, 0, local.Length);
			dataStart = Position;
			zipKeys = null;
			aesCounter = null;
			aesMac = null;
			if (header.IsEncrypted())
			{
				StartEncryption(header);
			}
			pipeline = null;
			if (header.GetCompressionMethod() != 0 && encoder != null)
			{
				encoder.Reset();
				if (encoder is IOutputChainable)
				{
					((IOutputChainable)encoder).SetChainedSink(this);
				}
				pipeline = new CompressionPipeline(this, encoder);
			}
		}

		private void StartEncryption(EntryHeader header)
		{
			byte[] password = header.GetTextBytes();
			int strength = header.GetAesStrength();
			if (strength > 0)
			{
				byte[] salt = header.GetExtraDataBytes();
				// A salt supplied by the header is reused only if its length suits the strength;
				// otherwise a random one is drawn.
				if (salt == null || salt.Length != AesExtraState.SaltLength(strength))
				{
					salt = RandomNumberGenerator.GetBytes(AesExtraState.SaltLength(strength));
				}
				int keyLength = AesExtraState.KeyLength(strength);
				byte[] derived = aesKeys.Derive(password, salt, strength);
				WriteRaw(salt, 0, salt.Length);
				// For key length k, derived holds the encryption key in bytes 0 to k-1, the HMAC
				// key in k to 2k-1 and the 2-byte password verifier at 2k; salt and verifier are
				// written unencrypted.
				WriteRaw(derived, 2 * keyLength, 2);
				aesCounter = new AesExtraState.Counter(derived.AsSpan(0, keyLength).ToArray());
				aesMac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA1, derived.AsSpan(keyLength, keyLength).ToArray());
				return;
			}
			zipKeys = new CryptoKeys(password);
			byte[] check = RandomNumberGenerator.GetBytes(12);
			// The last of the twelve random bytes is the check byte: the high byte of the DOS time
			// when a data descriptor follows or the CRC is negative, else the top CRC byte.
			// WriteData then encrypts it with the new keys.
			check[11] = (Flags(header) & 8) != 0 || header.GetCrc32() < 0 ? (byte)(header.GetDosTime() >> 8) : (byte)(header.GetCrc32() >> 24);
			WriteData(check, 0, 12);
		}

		/// <summary>
		/// Coded entry bytes on their way to the archive, encrypted when the entry is.
		/// </summary>
		public void WriteData(byte[] buffer, int offset, int count)
		{
			if (zipKeys == null && aesCounter == null)
			{
				WriteRaw(buffer, offset, count);
				return;
			}
			byte[] data = new byte[count];
			// Copied so the caller's buffer is not altered by encryption.
			Buffer.BlockCopy(buffer, offset, data, 0, count);
			if (zipKeys != null)
			{
				for (int index = 0; index < count; index++)
				{
					byte plain = data[index];
					data[index] = (byte)(plain ^ zipKeys.GetDecryptByte());
					// The keys advance with the plain byte, after the byte has been encrypted.
					zipKeys.UpdateKeys(plain);
				}
			}
			else
			{
				aesCounter.Transform(data, 0, count);
				// The MAC is taken over the encrypted bytes.
				aesMac.AppendData(data, 0, count);
			}
			WriteRaw(data, 0, count);
		}

		public void Yh(byte[] buffer, int offset, int count)
		{
			// Zero or negative counts are ignored and leave the CRC and size untouched.
			if (count <= 0)
			{
				return;
			}
			// CRC and uncompressed size are taken over the plain data before compression.
			crc.i(buffer, (uint)offset, (uint)count);
			uncompressed += count;
			if (pipeline == null)
			{
				WriteData(buffer, offset, count);
			}
			else
			{
				pipeline.WriteChunk(buffer, offset, count);
			}
		}

		public void Vx()
		{
			EntryHeader header = current;
			if (pipeline != null)
			{
				// The pipeline is flushed before the MAC is taken, so the last compressed bytes
				// are encrypted and covered by it.
				pipeline.FlushStream();
			}
			if (aesMac != null)
			{
				byte[] code = aesMac.GetHashAndReset();
				// Only the first 10 bytes of the HMAC-SHA1 are written, as the authentication
				// code.
				WriteRaw(code, 0, 10);
			}
			// AES-encrypted entries store a CRC of 0.
			header.SetCrc32(header.GetAesStrength() > 0 && header.IsEncrypted() ? 0 : crc.q());
			header.SetUncompressedSize(uncompressed);
			header.SetCompressedSize(Position - dataStart);
			// Rewrite gets an offset relative to this archive, without startingOffset. When a
			// rewrite is not asked for or fails, a data descriptor follows, and
			// SetDataDescriptor(true) makes the central directory flags show it.
			if (!(RewriteHeaders && !header.HasDataDescriptor() && Rewrite(header.GetLocalHeaderOffset() - startingOffset, LocalHeader(header, true))))
			{
				MemoryStream descriptor = new MemoryStream();
				Put(descriptor, 0x08074B50, 4);
				Put(descriptor, header.GetCrc32(), 4);
				// The descriptor sizes are 8 bytes each for zip64 entries and 4 otherwise.
				int size = UsesZip64(header) ? 8 : 4;
				Put(descriptor, header.GetCompressedSize(), size);
				Put(descriptor, header.GetUncompressedSize(), size);
				header.SetDataDescriptor(true);
				WriteRaw(descriptor.ToArray(), 0, (int)descriptor.Length);
			}
			written.Add(header);
			current = null;
			pipeline = null;
		}

		public void VI()
		{
			if (current != null)
			{
				Vx();
			}
			long directoryStart = startingOffset + Position;
			foreach (EntryHeader header in written)
			{
				byte[] name = NameBytes(header);
				byte[] extra = header.GetLocalExtraData() ?? new byte[0];
				byte[] note = header.GetComment().Length == 0 ? new byte[0] : (encoding.Length > 0 ? StringUtil2.KN(header.GetComment(), encoding) : StringUtil2.Rc(header.GetComment()));
				// A central entry also goes zip64 when its local header offset does not fit in 32
				// bits.
				bool zip64 = UsesZip64(header) || header.GetLocalHeaderOffset() >= 0xFFFFFFFFL;
				MemoryStream bytes = new MemoryStream();
				Put(bytes, 0x02014B50, 4);
				Put(bytes, zip64 ? 45 : 20, 2);
				Put(bytes, zip64 ? 45 : header.GetVersionNeeded(), 2);
				Put(bytes, Flags(header), 2);
				Put(bytes, StoredMethod(header), 2);
				Put(bytes, header.GetDosTime(), 4);
				Put(bytes, header.GetCrc32(), 4);
				Put(bytes, zip64 ? 0xFFFFFFFFL : header.GetCompressedSize(), 4);
				Put(bytes, zip64 ? 0xFFFFFFFFL : header.GetUncompressedSize(), 4);
				Put(bytes, name.Length, 2);
				// 28 extra bytes are the 4-byte field header plus three 8-byte values: sizes and
				// offset.
				Put(bytes, extra.Length + (zip64 ? 28 : 0), 2);
				Put(bytes, note.Length, 2);
				Put(bytes, 0, 2);
				Put(bytes, 0, 2);
				Put(bytes, header.GetExternalAttributes(), 4);
				Put(bytes, zip64 ? 0xFFFFFFFFL : header.GetLocalHeaderOffset(), 4);
				bytes.Write(name, 0, name.Length);
				if (zip64)
				{
					Put(bytes, 1, 2);
					Put(bytes, 24, 2);
					Put(bytes, header.GetUncompressedSize(), 8);
					Put(bytes, header.GetCompressedSize(), 8);
					Put(bytes, header.GetLocalHeaderOffset(), 8);
				}
				bytes.Write(extra, 0, extra.Length);
				bytes.Write(note, 0, note.Length);
				WriteRaw(bytes.ToArray(), 0, (int)bytes.Length);
			}
			long directoryEnd = startingOffset + Position;
			long directorySize = directoryEnd - directoryStart;
			// Zip64 end records are added when forced, at 65535 or more entries, or when the
			// directory starts beyond 32 bits; the classic record then holds 0xFFFF and 0xFFFFFFFF
			// markers.
			bool zip64End = forceZip64 || written.Count >= 0xFFFF || directoryStart >= 0xFFFFFFFFL;
			MemoryStream end = new MemoryStream();
			if (zip64End)
			{
				Put(end, 0x06064B50, 4);
				// 44 is the length of the zip64 end record after its signature and this size
				// field.
				Put(end, 44, 8);
				Put(end, 45, 2);
				Put(end, 45, 2);
				Put(end, 0, 4);
				Put(end, 0, 4);
				Put(end, written.Count, 8);
				Put(end, written.Count, 8);
				Put(end, directorySize, 8);
				Put(end, directoryStart, 8);
				Put(end, 0x07064B50, 4);
				Put(end, 0, 4);
				// The locator points at directoryEnd, where the zip64 end record was written, and
				// gives 1 as the disk count.
				Put(end, directoryEnd, 8);
				Put(end, 1, 4);
			}
			// The archive comment uses the same encoding choice as entry names.
			byte[] text = encoding.Length > 0 ? StringUtil2.KN(comment, encoding) : StringUtil2.Rc(comment);
			Put(end, 0x06054B50, 4);
			Put(end, 0, 2);
			Put(end, 0, 2);
			Put(end, zip64End ? 0xFFFF : written.Count, 2);
			Put(end, zip64End ? 0xFFFF : written.Count, 2);
			Put(end, zip64End ? 0xFFFFFFFFL : directorySize, 4);
			Put(end, zip64End ? 0xFFFFFFFFL : directoryStart, 4);
			Put(end, text.Length, 2);
			end.Write(text, 0, text.Length);
			WriteRaw(end.ToArray(), 0, (int)end.Length);
			if (output != null)
			{
				output.Flush();
			}
		}

		/// <summary>
		/// VI only flushes the output, so closing it is left to this call, made after VI.
		/// </summary>
		public virtual void xo()
		{
			if (output != null)
			{
				output.Close();
			}
		}
	}
}
