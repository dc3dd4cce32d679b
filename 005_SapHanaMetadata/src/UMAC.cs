/*
 * Computes a keyed message tag in layers, and provides a block cipher on 8-byte blocks built from
 * 32-bit add, shift and xor rounds. UmacTransform.Initialize expands a 16-byte key through AES
 * counter blocks into NH, polynomial, L3 and pad keys. Update passes data in 1024-byte chunks
 * through NH sums held in NhState and, once input exceeds one chunk, folds each chunk's result
 * into per-word polynomial accumulators held in UmacState. SetNonce finishes the hash, XORs in a
 * pad derived from the nonce and leaves the tag for GetTag. All arithmetic goes through Word64,
 * and the Xtea classes wrap XteaCore's block routines in encryptor and decryptor transforms that
 * copy the round count and variant from the algorithm object when they are created.
 */
namespace SapHana.Metadata
{
	
using System;
using System.Security.Cryptography;
/// <summary>
/// Holds one 64-bit unsigned value. The arithmetic methods return new instances and wrap modulo
/// 2^64 under C#'s default unchecked arithmetic. ReadBytes, ReadBytesPartial and Reset instead
/// overwrite this instance in place, which matters wherever an instance is shared.
/// </summary>
internal sealed class Word64
{
    private ulong value;
	public Word64()
	{
		value = 0;
	}
	public Word64(ulong initial)
	{
		value = initial;
	}
	public Word64(byte[] data, int offset):this(data, offset, 8)
	{
	}
	public Word64(byte[] data, int offset, int length)
	{
		value = StringUtil2.pW(data, offset, length);
	}
	public void ReadBytes(byte[] data, int offset)
	{
		ReadBytesPartial(data, offset, 8);
	}
	public void ReadBytesPartial(byte[] data, int offset, int length)
	{
		value = StringUtil2.pW(data, offset, length);
	}
	/// <summary>
	/// Writes the value big-endian: byte 0 gets bits 56-63 and byte 7 gets the low byte. The last
	/// four bytes are therefore the low 32 bits, which is what FinishLong and FinishShort copy into
	/// the tag.
	/// </summary>
	public byte[] ToBytes()
	{
		byte[] ba = new byte[8];
		ba[7] = (byte) (value & 0xff);
		ba[6] = (byte) ((value >> 8) & 0xff);
		ba[5] = (byte) ((value >> 16) & 0xff);
		ba[4] = (byte) ((value >> 24) & 0xff);
		ba[3] = (byte) ((value >> 32) & 0xff);
		ba[2] = (byte) ((value >> 40) & 0xff);
		ba[1] = (byte) ((value >> 48) & 0xff);
		ba[0] = (byte) ((value >> 56) & 0xff);
		return ba;
	}
	public ulong ToUInt64()
	{
		return value;
	}
	public void Reset()
	{
		value = 0;
	}
	public Word64 Add(Word64 other)
	{
		return new Word64() { value = value + other.value};
	}
	public Word64 AddUInt32(uint other)
	{
		return new Word64() { value = value + other};
	}
	public Word64 Subtract(Word64 other)
	{
		return new Word64() { value = value - other.value};
	}
	/// <summary>
	/// The int is converted to ulong first, so a negative argument sign-extends and the subtraction
	/// in effect adds its magnitude modulo 2^64.
	/// </summary>
	public Word64 SubtractInt32(int other)
	{
		return new Word64() { value = value - (ulong) other};
	}
	public Word64 Multiply(Word64 other)
	{
		return new Word64() { value = value * other.value};
	}
	public Word64 MultiplyInt32(int factor)
	{
		return new Word64() { value = value * (ulong) factor};
	}
	/// <summary>
	/// Widens right to ulong before multiplying, so the full product of two 32-bit values fits
	/// without loss; the NH and polynomial steps depend on this.
	/// </summary>
	public static Word64 MultiplyUInt32(uint left, uint right)
	{
		return new Word64() { value = left * (ulong) right};
	}
	/// <summary>
	/// A zero divisor throws DivideByZeroException; the only divisor passed here is Prime36.
	/// </summary>
	public Word64 Modulo(Word64 divisor)
	{
		return new Word64() { value = value % divisor.value};
	}
	public Word64 ShiftRight(int bits)
	{
		return new Word64() { value = value >> bits};
	}
	public Word64 And(Word64 mask)
	{
		return new Word64() { value = value & mask.value};
	}
	public Word64 Xor(Word64 other)
	{
		return new Word64() { value = value ^ other.value};
	}
	/// <summary>
	/// Compares as unsigned 64-bit numbers. PolyStep detects that an Add wrapped by finding the
	/// result smaller than one of its addends.
	/// </summary>
	public int CompareTo(Word64 other)
	{
		return this.value.CompareTo(other.value);
	}
	public override string ToString()
	{
		return StringUtil2.RL(this.ToBytes());
	}
}
/// <summary>
/// Running state of the NH layer. Key is the derived NH key, and BlockBuffer holds bytes not yet
/// hashed. ProcessedBytes counts the bytes hashed in this run and is also the offset into Key.
/// HashKeys holds the per-word running sums, despite its name.
/// </summary>
internal sealed class NhState
{
    public byte[] Key;
    public byte[] BlockBuffer;
    /// <summary>
    /// Between calls this stays in 0..64, because NhUpdate keeps a full 64-byte block buffered
    /// rather than hashing it.
    /// </summary>
    public int BufferedBytes;
    public int ProcessedBytes;
    public Word64[] HashKeys;
    public NhState(int count)
    {
        Key = null;
        BlockBuffer = new byte[64];
        BufferedBytes = 0;
        ProcessedBytes = 0;
        HashKeys = new Word64[count];
        for (int i = 0; i < count; i++)
        {
            HashKeys[i] = new Word64();
        }
    }
}
/// <summary>
/// One entry per tag word, where count is the tag length in bytes divided by 4. Each word has a
/// polynomial key and accumulator, four L3 keys at indexes 4*i..4*i+3 and four pad bytes at 4*i.
/// ChunkBytes counts the bytes passed to Update since the last tag.
/// </summary>
internal sealed class UmacState
{
    public NhState L1Hash;
    public Word64[] PolyKeys;
    public Word64[] PolyAccumulators;
    public Word64[] L3Keys;
    public byte[] PadBytes;
    public int ChunkBytes;
    public UmacState(int count)
    {
        L1Hash = new NhState(count);
        PolyKeys = new Word64[count];
        PolyAccumulators = new Word64[count];
        for (int i = 0; i < count; i++)
        {
            PolyKeys[i] = new Word64();
            PolyAccumulators[i] = new Word64();
        }
        L3Keys = new Word64[count * 4];
        for (int i = 0; i < count * 4; i++)
        {
            L3Keys[i] = new Word64();
        }
        // Initialize replaces this array with derived pad bytes of the same size.
        PadBytes = new byte[count * 4];
        ChunkBytes = 0;
    }
}
internal sealed class UmacTransform
{
    public static Word64 Prime36 = new Word64(68719476731);
    public static Word64 Prime64 = new Word64(18446744073709551557);
    public static Word64 Mask36 = new Word64(68719476735);
    /// <summary>
    /// Masking the polynomial keys with this limits each 32-bit half of a key, so the products and
    /// sums inside PolyStep fit in 64 bits.
    /// </summary>
    public static Word64 KeyMask = new Word64(144115183814443007);
    /// <summary>
    /// kdfCipher encrypts counter blocks for DeriveKey. padCipher turns nonceBlock into padBlock,
    /// and nonceBlock keeps the last encrypted input so ApplyPad can reuse padBlock.
    /// </summary>
    private ICryptoTransform kdfCipher;
    private ICryptoTransform padCipher;
    private byte[] padBlock;
    private byte[] nonceBlock;
    /// <summary>
    /// tagLength is 4, 8, 12 or 16 bytes and wordCount is 1 to 4; every branch on tagLength must
    /// stay in step with wordCount.
    /// </summary>
    private int tagLength;
    private int wordCount;
    private UmacState state;
    private byte[] tag;
	public UmacTransform()
	{
	}
	/// <summary>
	/// Returns the internal array itself, which the next SetNonce overwrites in place, so copy it
	/// to keep a tag.
	/// </summary>
	public byte[] GetTag()
	{
		return tag;
	}
	/// <summary>
	/// Must run before Update or SetNonce, since it creates all state. key needs at least 16 bytes:
	/// only the first 16 are copied, and a shorter array makes Array.Copy throw.
	/// </summary>
	public void Initialize(byte[] key, int tagBits)
	{
		switch (tagBits)
		{
			case 32:
			case 64:
			case 96:
			case 128:
				break;

			default :
				throw new CryptographicException("Unsupported UMAC Size");
		}
		// Example: 96 bits gives tagLength 12 and wordCount 3.
		tagLength = tagBits / 8;
		wordCount = tagLength / 4;
		tag = new byte[tagLength];
		byte[] aesKey = new byte[16];
		Array.Copy(key, 0, aesKey, 0, 16);
		SymmetricAlgorithm aes = CryptoHelper2.Qi("AES");
		CryptoHelper2.W(aes, CipherMode.ECB);
		CryptoHelper2.i(aes, 128);
		// The first 16 key bytes with a zero IV form the cipher behind every DeriveKey call, so
		// kdfCipher must exist before any derivation.
		this.kdfCipher = aes.CreateEncryptor(aesKey, new byte[16]);
		nonceBlock = new byte[16];
		padBlock = new byte[16];
		byte[] padKey = this.DeriveKey(0, 16);
		padCipher = aes.CreateEncryptor(padKey, new byte[16]);
		try
		{
			// Precomputes padBlock for the initial nonceBlock so the cache check in ApplyPad is
			// consistent from the start. Without it, a nonce matching that block would skip
			// encryption and XOR a pad that was never set.
			padCipher.TransformBlock(nonceBlock, 0, nonceBlock.Length, padBlock, 0);
		}
		 catch (System.Exception ex)
		{
			throw new CryptographicException(ex.Message);
		}
		state = new UmacState(wordCount);
		// Each extra word reads the NH key 16 bytes further along, so the key is 1024 bytes plus
		// 16 per extra word. For wordCount 4 that is 1072 bytes, and the last Nh128 block reads up
		// to byte 1071.
		state.L1Hash.Key = this.DeriveKey(1, 1024 + (wordCount - 1) * 16);
		ResetNh();
		// (wordCount*8+4)*8 bytes are derived, but only the 8 bytes at each multiple of 24 are
		// used. For wordCount 1 that is 96 bytes, of which bytes 0-7 become the key; each
		// accumulator then starts at 1.
		byte[] polyKey = this.DeriveKey(2, (wordCount * 8 + 4) * 8);
		for (int i = 0; i < wordCount; i++)
		{
			state.PolyKeys[i] = new Word64(polyKey, i * 24, 8);
			state.PolyKeys[i] = state.PolyKeys[i].And(KeyMask);
			state.PolyAccumulators[i] = new Word64(1);
		}
		// Word i takes its four L3 keys from bytes 64*i+32 to 64*i+63 of this output; for i = 1
		// that is offsets 96, 104, 112 and 120.
		byte[] l3Key = this.DeriveKey(3, wordCount * 64);
		for (int i = 0; i < wordCount; i++)
		{
			state.L3Keys[i * 4].ReadBytes(l3Key, (8 * i + 4) * 8);
			state.L3Keys[i * 4 + 1].ReadBytes(l3Key, (8 * i + 4) * 8 + 8);
			state.L3Keys[i * 4 + 2].ReadBytes(l3Key, (8 * i + 4) * 8 + 16);
			state.L3Keys[i * 4 + 3].ReadBytes(l3Key, (8 * i + 4) * 8 + 24);
		}
		for (int i = 0; i < wordCount * 4; i++)
		{
			// Each L3 key is brought below Prime36 here once, so no tag computation has to reduce
			// the keys again.
			state.L3Keys[i] = state.L3Keys[i].Modulo(Prime36);
		}
		// Four pad bytes per word; FinishLong and FinishShort XOR word i's result with bytes
		// 4*i..4*i+3.
		byte[] padBytes = this.DeriveKey(4, wordCount * 4);
		state.PadBytes = padBytes;
	}
	/// <summary>
	/// Input totalling up to 1024 bytes stays in NH state, so a message of at most one chunk can
	/// take the short path in ComputeHash. Once the total passes 1024, every completed chunk is
	/// NH-hashed and folded into the polynomial accumulators right away.
	/// </summary>
	public void Update(byte[] data, int offset, int length)
	{
		if ((state.ChunkBytes + length) <= 1024)
		{
			this.NhUpdate(data, offset, length);
			state.ChunkBytes += length;
		}
		else
		{
			// ChunkBytes of exactly 1024 means the whole first chunk still sits in NH state,
			// because the first branch admitted it. Forcing chunkOffset to 1024 makes fill zero,
			// so that chunk is finalized and folded before new data arrives. Example: ChunkBytes
			// 1024 and length 10 give fill 0, and the 10 bytes then start the next chunk.
			int chunkOffset = state.ChunkBytes % 1024;
			if (state.ChunkBytes == 1024)
			{
				chunkOffset = 1024;
			}
			if ((chunkOffset + length) >= 1024)
			{
				// A zero chunkOffset means the previous chunk was already folded, so nothing is
				// pending.
				if (chunkOffset != 0)
				{
					// Example: ChunkBytes 1500 and length 600 give chunkOffset 476 and fill 548,
					// which completes the current chunk. The remaining 52 bytes go to NhUpdate
					// below.
					int fill = 1024 - chunkOffset;
					this.NhUpdate(data, offset, fill);
					byte[] hashed = this.NhFinal();
					state.ChunkBytes += fill;
					this.PolyUpdate(hashed);
					length -= fill;
					offset += fill;
				}
				// Whole chunks bypass the NH buffer: HashChunk hashes them straight from data with
				// fresh sums. This is valid only because NH state is empty at a chunk boundary
				// here.
				while (length >= 1024)
				{
					byte[] hashed = HashChunk(data, offset);
					state.ChunkBytes += 1024;
					length -= 1024;
					offset += 1024;
					this.PolyUpdate(hashed);
				}
			}
			// The tail, shorter than a chunk, stays buffered until more data arrives or SetNonce
			// runs.
			if (length > 0)
			{
				this.NhUpdate(data, offset, length);
				state.ChunkBytes += length;
			}
		}
	}
	/// <summary>
	/// Finishes the tag for everything passed to Update since the last call, resets hashing state
	/// for the next message, then applies the nonce pad. The length check runs first, so a
	/// wrong-sized nonce leaves pending data intact.
	/// </summary>
	public void SetNonce(byte[] nonce)
	{
		if (nonce.Length != 8)
		{
			throw new CryptographicException("Unsupported nonce Size");
		}
		ComputeHash();
		ApplyPad(nonce);
	}
	/// <summary>
	/// Above 1024 bytes the polynomial path is used, and a partial last chunk is folded first. A
	/// multiple of 1024 has nothing pending, because Update already folded each full chunk. Up to
	/// 1024 bytes, including zero, go through FinishShort with the NH result alone. Example:
	/// exactly 1024 bytes takes the short path, while 1025 takes the long one.
	/// </summary>
	private void ComputeHash()
	{
		byte[] nhResult = null;
		if (state.ChunkBytes > 1024)
		{
			if ((state.ChunkBytes % 1024) != 0)
			{
				nhResult = this.NhFinal();
				this.PolyUpdate(nhResult);
			}
			this.FinishLong();
		}
		else
		{
			nhResult = this.NhFinal();
			this.FinishShort(nhResult);
		}
		this.ResetState();
	}
	/// <summary>
	/// Restores the per-message state that Initialize set up: empty NH sums, zero ChunkBytes and
	/// accumulators of 1 for each word in use. Keys and the pad cache carry over between messages.
	/// </summary>
	private void ResetState()
	{
		ResetNh();
		state.ChunkBytes = 0;
		state.PolyAccumulators[0] = new Word64(1);
		if (tagLength >= 8)
		{
			state.PolyAccumulators[1] = new Word64(1);
		}
		if (tagLength >= 12)
		{
			state.PolyAccumulators[2] = new Word64(1);
		}
		if (tagLength == 16)
		{
			state.PolyAccumulators[3] = new Word64(1);
		}
	}
	/// <summary>
	/// One AES block yields the pad. With 4-byte tags the block holds four pads and with 8-byte
	/// tags two, chosen by the low bits of the last nonce byte. Those bits are cleared before
	/// encryption, so neighbouring nonces share one block. Example: tag 4 and last nonce byte 0x05
	/// give padIndex 1, block input byte 0x04 and pad bytes 4..7.
	/// </summary>
	private void ApplyPad(byte[] nonce)
	{
		int indexMask = 0;
		if (tagLength == 4)
		{
			indexMask = 3;
		}
		else
		{
			if (tagLength == 8)
			{
				indexMask = 1;
			}
			else
			{
				if (tagLength > 8)
				{
					indexMask = 0;
				}
			}
		}
		int padIndex = 0;
		if (indexMask != 0)
		{
			padIndex = nonce[7] & indexMask;
		}
		byte[] nonceTail = new byte[4];
		Array.Copy(nonce, 4, nonceTail, 0, 4);
		nonceTail[3] &= (byte) (~indexMask);
		// padCipher runs only when the masked nonce differs from the block encrypted last time.
		// Bytes 8..15 of nonceBlock always stay zero, so these eight comparisons decide whether
		// the cache hits.
		if (nonceTail[0] != nonceBlock[4] || nonceTail[1] != nonceBlock[5] || nonceTail[2] != nonceBlock[6] || nonceTail[3] != nonceBlock[7] || nonce[0] != nonceBlock[0] || nonce[1] != nonceBlock[1] || nonce[2] != nonceBlock[2] || nonce[3] != nonceBlock[3])
		{
			Array.Copy(nonce, 0, nonceBlock, 0, 4);
			Array.Copy(nonceTail, 0, nonceBlock, 4, 4);
			try
			{
				padCipher.TransformBlock(nonceBlock, 0, nonceBlock.Length, padBlock, 0);
			}
			 catch (System.Exception ex)
			{
				throw new CryptographicException(ex.Message);
			}
		}
		if (tagLength == 4)
		{
			tag[0] = (byte) (tag[0] ^ padBlock[padIndex * 4]);
			tag[1] = (byte) (tag[1] ^ padBlock[padIndex * 4 + 1]);
			tag[2] = (byte) (tag[2] ^ padBlock[padIndex * 4 + 2]);
			tag[3] = (byte) (tag[3] ^ padBlock[padIndex * 4 + 3]);
		}
		else
		{
			if (tagLength == 8)
			{
				tag[0] = (byte) (tag[0] ^ padBlock[padIndex * 8]);
				tag[1] = (byte) (tag[1] ^ padBlock[padIndex * 8 + 1]);
				tag[2] = (byte) (tag[2] ^ padBlock[padIndex * 8 + 2]);
				tag[3] = (byte) (tag[3] ^ padBlock[padIndex * 8 + 3]);
				tag[4] = (byte) (tag[4] ^ padBlock[padIndex * 8 + 4]);
				tag[5] = (byte) (tag[5] ^ padBlock[padIndex * 8 + 5]);
				tag[6] = (byte) (tag[6] ^ padBlock[padIndex * 8 + 6]);
				tag[7] = (byte) (tag[7] ^ padBlock[padIndex * 8 + 7]);
			}
			else
			{
				// Tags of 12 and 16 bytes use the pad block from its start, with no index.
				if (tagLength == 12 || tagLength == 16)
				{
					tag[0] = (byte) (tag[0] ^ padBlock[0]);
					tag[1] = (byte) (tag[1] ^ padBlock[1]);
					tag[2] = (byte) (tag[2] ^ padBlock[2]);
					tag[3] = (byte) (tag[3] ^ padBlock[3]);
					tag[4] = (byte) (tag[4] ^ padBlock[4]);
					tag[5] = (byte) (tag[5] ^ padBlock[5]);
					tag[6] = (byte) (tag[6] ^ padBlock[6]);
					tag[7] = (byte) (tag[7] ^ padBlock[7]);
					tag[8] = (byte) (tag[8] ^ padBlock[8]);
					tag[9] = (byte) (tag[9] ^ padBlock[9]);
					tag[10] = (byte) (tag[10] ^ padBlock[10]);
					tag[11] = (byte) (tag[11] ^ padBlock[11]);
				}
				if (tagLength == 16)
				{
					tag[12] = (byte) (tag[12] ^ padBlock[12]);
					tag[13] = (byte) (tag[13] ^ padBlock[13]);
					tag[14] = (byte) (tag[14] ^ padBlock[14]);
					tag[15] = (byte) (tag[15] ^ padBlock[15]);
				}
			}
		}
	}
	/// <summary>
	/// Reads one 8-byte NH value per word from nhResult at offset 8*i and folds it into accumulator
	/// i using key i.
	/// </summary>
	private void PolyUpdate(byte[] nhResult)
	{
		// All ones in the low 32 bits, so the test below matches words whose top half is all ones.
		Word64 highLimit = new Word64(4294967295);
		for (int i = 0; i < wordCount; i++)
		{
			Word64 word = new Word64(nhResult, i * 8);
			// A word whose top 32 bits equal 0xFFFFFFFF goes in as two steps: first the marker
			// Prime64 - 1, then the word minus 59. Every other word goes in directly.
			if (word.ShiftRight(32).CompareTo(highLimit) == 0)
			{
				state.PolyAccumulators[i] = PolyStep(state.PolyAccumulators[i], state.PolyKeys[i], Prime64.SubtractInt32(1));
				state.PolyAccumulators[i] = PolyStep(state.PolyAccumulators[i], state.PolyKeys[i], word.SubtractInt32(59));
			}
			else
			{
				state.PolyAccumulators[i] = PolyStep(state.PolyAccumulators[i], state.PolyKeys[i], word);
			}
		}
	}
	/// <summary>
	/// Returns accumulator * polyKey + word modulo Prime64, reduced only partially: the result fits
	/// in 64 bits but may still be Prime64 or more, which FinishLong corrects. Both factors are
	/// split into 32-bit halves. Parts that would land at 2^64 or above, the high-by-high product
	/// and the high half of the cross term, are multiplied by 59 and added to the low part, since
	/// 2^64 exceeds Prime64 by 59.
	/// </summary>
	private Word64 PolyStep(Word64 accumulator, Word64 polyKey, Word64 word)
	{
		uint keyHigh = (uint) (polyKey.ToUInt64() >> 32);
		uint keyLow = (uint) polyKey.ToUInt64();
		uint accHigh = (uint) (accumulator.ToUInt64() >> 32);
		uint accLow = (uint) accumulator.ToUInt64();
		Word64 cross = Word64.MultiplyUInt32(keyHigh, accLow).Add(Word64.MultiplyUInt32(accHigh, keyLow));
		uint crossLow = (uint) cross.ToUInt64();
		uint crossHigh = (uint) (cross.ToUInt64() >> 32);
		Word64 result = Word64.MultiplyUInt32(keyHigh, accHigh).AddUInt32(crossHigh).MultiplyInt32(59).Add(Word64.MultiplyUInt32(accLow, keyLow));
		Word64 shifted = new Word64((ulong) crossLow << 32);
		 result = result.Add(shifted);
		// A wrapped Add leaves a result smaller than its addend. The lost 2^64 is worth 59 modulo
		// Prime64, so 59 is added back.
		if (result.CompareTo(shifted) < 0)
		{
			result = result.AddUInt32(59);
		}
		result = result.Add(word);
		if (result.CompareTo(word) < 0)
		{
			result = result.AddUInt32(59);
		}
		return result;
	}
	/// <summary>
	/// For each word: reduces the accumulator, hashes it through L3Hash with that word's four keys,
	/// reduces modulo Prime36, XORs the word's four pad bytes and stores the low 32 bits at tag
	/// offset 4*i.
	/// </summary>
	private void FinishLong()
	{
		for (int i = 0; i < wordCount; i++)
		{
			// One subtraction suffices, because any 64-bit value is less than twice Prime64.
			if (state.PolyAccumulators[i].CompareTo(Prime64) >= 0)
			{
				state.PolyAccumulators[i] = state.PolyAccumulators[i].Subtract(Prime64);
			}
			Word64 l3 = this.L3Hash(state.L3Keys, i * 4, state.PolyAccumulators[i]);
			byte[] bytes = this.Reduce36(l3).Xor(new Word64(state.PadBytes, 4 * i, 4)).ToBytes();
			Array.Copy(bytes, bytes.Length - 4, tag, 4 * i, 4);
		}
	}
	/// <summary>
	/// Does the same finishing as FinishLong, but on the raw 8-byte NH values, skipping the
	/// polynomial layer for messages of at most one chunk. word is reused, because ReadBytes
	/// overwrites it in place.
	/// </summary>
	private void FinishShort(byte[] nhResult)
	{
		Word64 word = new Word64();
		word.ReadBytes(nhResult, 0);
		Word64 l3 = this.L3Hash(state.L3Keys, 0, word);
		byte[] bytes = this.Reduce36(l3).Xor(new Word64(state.PadBytes, 0, 4)).ToBytes();
		Array.Copy(bytes, bytes.Length - 4, tag, 0, 4);
		if (tagLength >= 8)
		{
			word.ReadBytes(nhResult, 8);
			l3 = this.L3Hash(state.L3Keys, 4, word);
			bytes = this.Reduce36(l3).Xor(new Word64(state.PadBytes, 4, 4)).ToBytes();
			Array.Copy(bytes, bytes.Length - 4, tag, 4, 4);
		}
		if (tagLength >= 12)
		{
			word.ReadBytes(nhResult, 16);
			l3 = this.L3Hash(state.L3Keys, 8, word);
			bytes = this.Reduce36(l3).Xor(new Word64(state.PadBytes, 8, 4)).ToBytes();
			Array.Copy(bytes, bytes.Length - 4, tag, 8, 4);
		}
		if (tagLength >= 16)
		{
			word.ReadBytes(nhResult, 24);
			l3 = this.L3Hash(state.L3Keys, 12, word);
			bytes = this.Reduce36(l3).Xor(new Word64(state.PadBytes, 12, 4)).ToBytes();
			Array.Copy(bytes, bytes.Length - 4, tag, 12, 4);
		}
	}
	/// <summary>
	/// Splits the big-endian bytes of input into four 2-byte slices. It returns the sum of each
	/// slice times keys[offset..offset+3], wrapping modulo 2^64.
	/// </summary>
	private Word64 L3Hash(Word64[] keys, int offset, Word64 input)
	{
		Word64 zero;
		Word64 partial;
		zero = new Word64 (0);
		byte[] bytes = input.ToBytes();
		partial = zero.Add(keys[offset].Multiply(new Word64(bytes, 0, 2)));
		return partial.Add(keys[offset + 1].Multiply(new Word64(bytes, 2, 2))).Add(keys[offset + 2].Multiply(new Word64(bytes, 4, 2))).Add(keys[offset + 3].Multiply(new Word64(bytes, 6, 2)));
	}
	/// <summary>
	/// Relies on 2^36 exceeding Prime36 by 5: bits above position 36 are folded back, times 5, onto
	/// the low 36 bits. One conditional subtraction then brings the result under Prime36, and only
	/// the low 32 bits are returned for the tag.
	/// </summary>
	private Word64 Reduce36(Word64 input)
	{
		Word64 reduced;
		reduced = input.ShiftRight(36).MultiplyInt32(5).Add(input.And(UmacTransform.Mask36));
		if (reduced.CompareTo(UmacTransform.Prime36) >= 0)
		{
			reduced = reduced.Subtract(UmacTransform.Prime36);
		}
		return reduced.And(new Word64(0xffffffff));
	}
	/// <summary>
	/// Hashes one full 1024-byte chunk straight from data into fresh sums, without touching the NH
	/// buffer or its sums. It returns wordCount 8-byte values laid out like NhFinal's result.
	/// </summary>
	private byte[] HashChunk(byte[] data, int offset)
	{
		Word64[] sums = new Word64[wordCount];
		// The sums start from the value produced by ft for 8192, the chunk length in bits, before
		// the chunk's products are added.
		byte[] lengthBytes = StringUtil2.ft (1024 * 8);
		sums[0] = new Word64(lengthBytes, 0);
		if (tagLength >= 8)
		{
			sums[1] = new Word64(lengthBytes, 0);
		}
		if (tagLength >= 12)
		{
			sums[2] = new Word64(lengthBytes, 0);
		}
		if (tagLength >= 16)
		{
			sums[3] = new Word64(lengthBytes, 0);
		}
		byte[] result = new byte[wordCount * 8];
		switch (tagLength)
		{
			case 4:
				// The key offset is ProcessedBytes, which is zero here because Update calls this
				// only at a chunk boundary.
				this.Nh32(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, sums, 1024);
				break;

			case 8:
				this.Nh64(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, sums, 1024);
				break;

			case 12:
				this.Nh96(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, sums, 1024);
				break;

			case 16:
				this.Nh128(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, sums, 1024);
				break;
		}
		Array.Copy(sums[0].ToBytes(), 0, result, 0, 8);
		if (tagLength >= 8)
		{
			Array.Copy(sums[1].ToBytes(), 0, result, 8, 8);
		}
		if (tagLength >= 12)
		{
			Array.Copy(sums[2].ToBytes(), 0, result, 16, 8);
		}
		if (tagLength >= 16)
		{
			Array.Copy(sums[3].ToBytes(), 0, result, 24, 8);
		}
		return result;
	}
	/// <summary>
	/// Tops up a partial buffer to 64 bytes and hashes it, then hashes whole 64-byte runs straight
	/// from data and keeps at most 64 bytes buffered. ProcessedBytes rises only after each NhBlocks
	/// call, because it is the key offset that call must read from.
	/// </summary>
	private void NhUpdate(byte[] data, int offset, int length)
	{
		int take;
		int buffered = state.L1Hash.BufferedBytes;
		if ((buffered + length) >= 64)
		{
			if (buffered > 0)
			{
				take = 64 - buffered;
				Array.Copy(data, offset, state.L1Hash.BlockBuffer, buffered, take);
				this.NhBlocks(state.L1Hash.BlockBuffer, 0, 64);
				length -= take;
				offset += take;
				state.L1Hash.ProcessedBytes += 64;
			}
			// The test is > 64, not >= 64, so an exact 64-byte remainder stays buffered. length &
			// -64 rounds down to a multiple of 64: 100 bytes hash 64 and keep 36, while 128 bytes
			// all hash at once.
			while (length > 64)
			{
				take = (length & -(64));
				this.NhBlocks(data, offset, take);
				length -= take;
				offset += take;
				state.L1Hash.ProcessedBytes += take;
			}
			buffered = 0;
		}
		Array.Copy(data, offset, state.L1Hash.BlockBuffer, buffered, length);
		state.L1Hash.BufferedBytes = buffered + length;
	}
	/// <summary>
	/// Zero-pads buffered bytes to a multiple of 32 and hashes them, then adds the length in bits
	/// (unpadded bytes times 8) to each sum. Example: 40 buffered bytes pad to 64, and if nothing
	/// else was hashed the added length is 320. NH state is reset before returning.
	/// </summary>
	private byte[] NhFinal()
	{
		byte[] result = new byte[wordCount * 8];
		if (state.L1Hash.BufferedBytes != 0)
		{
			int padded = state.L1Hash.BufferedBytes + 31 & -(32);
			for (int i = state.L1Hash.BufferedBytes; i < padded; i++)
			{
				state.L1Hash.BlockBuffer[i] = 0;
			}
			this.NhBlocks(state.L1Hash.BlockBuffer, 0, padded);
			state.L1Hash.ProcessedBytes += state.L1Hash.BufferedBytes;
		}
		else
		{
			// With no data at all, 32 zero bytes are hashed, because the NH routines need at least
			// one 32-byte block.
			if (state.L1Hash.ProcessedBytes == 0)
			{
				int padded = 64 / 2;
				for (int i = 0; i < padded; i++)
				{
					state.L1Hash.BlockBuffer[i] = 0;
				}
				this.NhBlocks(state.L1Hash.BlockBuffer, 0, padded);
			}
		}
		int bits = state.L1Hash.ProcessedBytes << 3;
		Array.Copy(state.L1Hash.HashKeys[0].AddUInt32(((uint) bits)).ToBytes(), 0, result, 0, 8);
		if (tagLength >= 8)
		{
			Array.Copy(state.L1Hash.HashKeys[1].AddUInt32(((uint) bits)).ToBytes(), 0, result, 8, 8);
		}
		if (tagLength >= 12)
		{
			Array.Copy(state.L1Hash.HashKeys[2].AddUInt32(((uint) bits)).ToBytes(), 0, result, 16, 8);
		}
		if (tagLength >= 16)
		{
			Array.Copy(state.L1Hash.HashKeys[3].AddUInt32(((uint) bits)).ToBytes(), 0, result, 24, 8);
		}
		ResetNh();
		return result;
	}
	/// <summary>
	/// Clears the sums in place with Reset, so the Word64 objects in HashKeys are reused rather
	/// than replaced.
	/// </summary>
	private void ResetNh()
	{
		state.L1Hash.ProcessedBytes = 0;
		state.L1Hash.BufferedBytes = 0;
		state.L1Hash.HashKeys[0].Reset();
		if (tagLength >= 8)
		{
			state.L1Hash.HashKeys[1].Reset();
		}
		if (tagLength >= 12)
		{
			state.L1Hash.HashKeys[2].Reset();
		}
		if (tagLength >= 16)
		{
			state.L1Hash.HashKeys[3].Reset();
		}
	}
	/// <summary>
	/// Dispatches on tagLength to the NH routine that updates wordCount sums in HashKeys. length
	/// must be a positive multiple of 32, and the key offset is the current ProcessedBytes.
	/// </summary>
	private void NhBlocks(byte[] data, int offset, int length)
	{
		switch (tagLength)
		{
			case 4:
				this.Nh32(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, state.L1Hash.HashKeys, length);
				break;

			case 8:
				this.Nh64(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, state.L1Hash.HashKeys, length);
				break;

			case 12:
				this.Nh96(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, state.L1Hash.HashKeys, length);
				break;

			case 16:
				this.Nh128(state.L1Hash.Key, state.L1Hash.ProcessedBytes, data, offset, state.L1Hash.HashKeys, length);
				break;
		}
	}
	/// <summary>
	/// Each 32-byte block adds four products (k[j]+m[j]) * (k[j+4]+m[j+4]), for j from 0 to 3, to
	/// the sum. The 32-bit additions wrap, and each product is kept at 64 bits. Message words are
	/// read little-endian and key words big-endian. The do-while runs its body before testing, so
	/// length must be at least 32; both offsets advance 32 per block.
	/// </summary>
	private void Nh32(byte[] key, int keyOffset, byte[] data, int dataOffset, Word64[] sums, int length)
	{
		int blocks = length / 8 / 4;
		Word64 sum0 = sums[0];
		do
		{
			uint m0 = UmacTransform.ReadLittleEndian(data, dataOffset);
			uint m1 = UmacTransform.ReadLittleEndian(data, dataOffset + 4);
			uint m2 = UmacTransform.ReadLittleEndian(data, dataOffset + 8);
			uint m3 = UmacTransform.ReadLittleEndian(data, dataOffset + 12);
			uint m4 = UmacTransform.ReadLittleEndian(data, dataOffset + 16);
			uint m5 = UmacTransform.ReadLittleEndian(data, dataOffset + 20);
			uint m6 = UmacTransform.ReadLittleEndian(data, dataOffset + 24);
			uint m7 = UmacTransform.ReadLittleEndian(data, dataOffset + 28);
			uint k0 = UmacTransform.ReadBigEndian(key, keyOffset);
			uint k1 = UmacTransform.ReadBigEndian(key, keyOffset + 4);
			uint k2 = UmacTransform.ReadBigEndian(key, keyOffset + 8);
			uint k3 = UmacTransform.ReadBigEndian(key, keyOffset + 12);
			uint k4 = UmacTransform.ReadBigEndian(key, keyOffset + 16);
			uint k5 = UmacTransform.ReadBigEndian(key, keyOffset + 20);
			uint k6 = UmacTransform.ReadBigEndian(key, keyOffset + 24);
			uint k7 = UmacTransform.ReadBigEndian(key, keyOffset + 28);
			sum0 = sum0.Add(Word64.MultiplyUInt32(k0 + m0, k4 + m4));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k1 + m1, k5 + m5));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k2 + m2, k6 + m6));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k3 + m3, k7 + m7));
			dataOffset += 32;
			keyOffset += 32;
		}
		while ((--blocks) != 0);
		sums[0] = sum0;
	}
	/// <summary>
	/// Computes the same per-block products as Nh32, plus a second sum using the key shifted 16
	/// bytes (k4 onward), so one pass serves two tag words.
	/// </summary>
	private void Nh64(byte[] key, int keyOffset, byte[] data, int dataOffset, Word64[] sums, int length)
	{
		int blocks = length / 8 / 4;
		Word64 sum0 = sums[0];
		Word64 sum1 = sums[1];
		uint k0 = UmacTransform.ReadBigEndian(key, keyOffset);
		uint k1 = UmacTransform.ReadBigEndian(key, keyOffset + 4);
		uint k2 = UmacTransform.ReadBigEndian(key, keyOffset + 8);
		uint k3 = UmacTransform.ReadBigEndian(key, keyOffset + 12);
		do
		{
			uint m0 = UmacTransform.ReadLittleEndian (data, dataOffset);
			uint m1 = UmacTransform.ReadLittleEndian (data, dataOffset + 4);
			uint m2 = UmacTransform.ReadLittleEndian (data, dataOffset + 8);
			uint m3 = UmacTransform.ReadLittleEndian (data, dataOffset + 12);
			uint m4 = UmacTransform.ReadLittleEndian (data, dataOffset + 16);
			uint m5 = UmacTransform.ReadLittleEndian (data, dataOffset + 20);
			uint m6 = UmacTransform.ReadLittleEndian (data, dataOffset + 24);
			uint m7 = UmacTransform.ReadLittleEndian (data, dataOffset + 28);
			uint k4 = UmacTransform.ReadBigEndian(key, keyOffset + 16);
			uint k5 = UmacTransform.ReadBigEndian(key, keyOffset + 20);
			uint k6 = UmacTransform.ReadBigEndian(key, keyOffset + 24);
			uint k7 = UmacTransform.ReadBigEndian(key, keyOffset + 28);
			uint k8 = UmacTransform.ReadBigEndian(key, keyOffset + 32);
			uint k9 = UmacTransform.ReadBigEndian(key, keyOffset + 36);
			uint k10 = UmacTransform.ReadBigEndian(key, keyOffset + 40);
			uint k11 = UmacTransform.ReadBigEndian(key, keyOffset + 44);
			sum0 = sum0.Add(Word64.MultiplyUInt32(k0 + m0, k4 + m4));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k4 + m0, k8 + m4));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k1 + m1, k5 + m5));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k5 + m1, k9 + m5));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k2 + m2, k6 + m6));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k6 + m2, k10 + m6));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k3 + m3, k7 + m7));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k7 + m3, k11 + m7));
			// The next block's first four key words are this block's k8..k11, because keyOffset
			// moves 32 bytes, so they are carried over instead of reread.
			k0 = k8;
			k1 = k9;
			k2 = k10;
			k3 = k11;
			dataOffset += 32;
			keyOffset += 32;
		}
		while ((--blocks) != 0);
		sums[0] = sum0;
		sums[1] = sum1;
	}
	/// <summary>
	/// Keeps three sums, using the key at shifts of 0, 16 and 32 bytes. k0..k7 are loaded once and
	/// then carried over from k8..k15, so each block reads only 32 new key bytes.
	/// </summary>
	private void Nh96(byte[] key, int keyOffset, byte[] data, int dataOffset, Word64[] sums, int length)
	{
		int blocks = length / 8 / 4;
		Word64 sum0 = sums[0];
		Word64 sum1 = sums[1];
		Word64 sum2 = sums[2];
		uint k0 = UmacTransform.ReadBigEndian(key, keyOffset);
		uint k1 = UmacTransform.ReadBigEndian(key, keyOffset + 4);
		uint k2 = UmacTransform.ReadBigEndian(key, keyOffset + 8);
		uint k3 = UmacTransform.ReadBigEndian(key, keyOffset + 12);
		uint k4 = UmacTransform.ReadBigEndian(key, keyOffset + 16);
		uint k5 = UmacTransform.ReadBigEndian(key, keyOffset + 20);
		uint k6 = UmacTransform.ReadBigEndian(key, keyOffset + 24);
		uint k7 = UmacTransform.ReadBigEndian(key, keyOffset + 28);
		do
		{
			uint m0 = UmacTransform.ReadLittleEndian (data, dataOffset);
			uint m1 = UmacTransform.ReadLittleEndian (data, dataOffset + 4);
			uint m2 = UmacTransform.ReadLittleEndian (data, dataOffset + 8);
			uint m3 = UmacTransform.ReadLittleEndian (data, dataOffset + 12);
			uint m4 = UmacTransform.ReadLittleEndian (data, dataOffset + 16);
			uint m5 = UmacTransform.ReadLittleEndian (data, dataOffset + 20);
			uint m6 = UmacTransform.ReadLittleEndian (data, dataOffset + 24);
			uint m7 = UmacTransform.ReadLittleEndian (data, dataOffset + 28);
			uint k8 = UmacTransform.ReadBigEndian(key, keyOffset + 32);
			uint k9 = UmacTransform.ReadBigEndian(key, keyOffset + 36);
			uint k10 = UmacTransform.ReadBigEndian(key, keyOffset + 40);
			uint k11 = UmacTransform.ReadBigEndian(key, keyOffset + 44);
			uint k12 = UmacTransform.ReadBigEndian(key, keyOffset + 48);
			uint k13 = UmacTransform.ReadBigEndian(key, keyOffset + 52);
			uint k14 = UmacTransform.ReadBigEndian(key, keyOffset + 56);
			uint k15 = UmacTransform.ReadBigEndian(key, keyOffset + 60);
			sum0 = sum0.Add(Word64.MultiplyUInt32(k0 + m0, k4 + m4));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k4 + m0, k8 + m4));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k8 + m0, k12 + m4));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k1 + m1, k5 + m5));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k5 + m1, k9 + m5));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k9 + m1, k13 + m5));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k2 + m2, k6 + m6));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k6 + m2, k10 + m6));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k10 + m2, k14 + m6));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k3 + m3, k7 + m7));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k7 + m3, k11 + m7));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k11 + m3, k15 + m7));
			k0 = k8;
			k1 = k9;
			k2 = k10;
			k3 = k11;
			k4 = k12;
			k5 = k13;
			k6 = k14;
			k7 = k15;
			dataOffset += 32;
			keyOffset += 32;
		}
		while ((--blocks) != 0);
		sums[0] = sum0;
		sums[1] = sum1;
		sums[2] = sum2;
	}
	/// <summary>
	/// Keeps four sums, using the key at shifts of 0, 16, 32 and 48 bytes. A block reads key bytes
	/// up to keyOffset+79, which is why the NH key is 48 bytes longer than 1024 when four words are
	/// used.
	/// </summary>
	private void Nh128(byte[] key, int keyOffset, byte[] data, int dataOffset, Word64[] sums, int length)
	{
		int blocks = length / 8 / 4;
		Word64 sum0 = sums[0];
		Word64 sum1 = sums[1];
		Word64 sum2 = sums[2];
		Word64 sum3 = sums[3];
		uint k0 = UmacTransform.ReadBigEndian(key, keyOffset);
		uint k1 = UmacTransform.ReadBigEndian(key, keyOffset + 4);
		uint k2 = UmacTransform.ReadBigEndian(key, keyOffset + 8);
		uint k3 = UmacTransform.ReadBigEndian(key, keyOffset + 12);
		uint k4 = UmacTransform.ReadBigEndian(key, keyOffset + 16);
		uint k5 = UmacTransform.ReadBigEndian(key, keyOffset + 20);
		uint k6 = UmacTransform.ReadBigEndian(key, keyOffset + 24);
		uint k7 = UmacTransform.ReadBigEndian(key, keyOffset + 28);
		do
		{
			uint m0 = UmacTransform.ReadLittleEndian (data, dataOffset);
			uint m1 = UmacTransform.ReadLittleEndian (data, dataOffset + 4);
			uint m2 = UmacTransform.ReadLittleEndian (data, dataOffset + 8);
			uint m3 = UmacTransform.ReadLittleEndian (data, dataOffset + 12);
			uint m4 = UmacTransform.ReadLittleEndian (data, dataOffset + 16);
			uint m5 = UmacTransform.ReadLittleEndian (data, dataOffset + 20);
			uint m6 = UmacTransform.ReadLittleEndian (data, dataOffset + 24);
			uint m7 = UmacTransform.ReadLittleEndian (data, dataOffset + 28);
			uint k8 = UmacTransform.ReadBigEndian(key, keyOffset + 32);
			uint k9 = UmacTransform.ReadBigEndian(key, keyOffset + 36);
			uint k10 = UmacTransform.ReadBigEndian(key, keyOffset + 40);
			uint k11 = UmacTransform.ReadBigEndian(key, keyOffset + 44);
			uint k12 = UmacTransform.ReadBigEndian(key, keyOffset + 48);
			uint k13 = UmacTransform.ReadBigEndian(key, keyOffset + 52);
			uint k14 = UmacTransform.ReadBigEndian(key, keyOffset + 56);
			uint k15 = UmacTransform.ReadBigEndian(key, keyOffset + 60);
			uint k16 = UmacTransform.ReadBigEndian(key, keyOffset + 64);
			uint k17 = UmacTransform.ReadBigEndian(key, keyOffset + 68);
			uint k18 = UmacTransform.ReadBigEndian(key, keyOffset + 72);
			uint k19 = UmacTransform.ReadBigEndian(key, keyOffset + 76);
			sum0 = sum0.Add(Word64.MultiplyUInt32(k0 + m0, k4 + m4));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k4 + m0, k8 + m4));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k8 + m0, k12 + m4));
			sum3 = sum3.Add(Word64.MultiplyUInt32(k12 + m0, k16 + m4));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k1 + m1, k5 + m5));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k5 + m1, k9 + m5));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k9 + m1, k13 + m5));
			sum3 = sum3.Add(Word64.MultiplyUInt32(k13 + m1, k17 + m5));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k2 + m2, k6 + m6));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k6 + m2, k10 + m6));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k10 + m2, k14 + m6));
			sum3 = sum3.Add(Word64.MultiplyUInt32(k14 + m2, k18 + m6));
			sum0 = sum0.Add(Word64.MultiplyUInt32(k3 + m3, k7 + m7));
			sum1 = sum1.Add(Word64.MultiplyUInt32(k7 + m3, k11 + m7));
			sum2 = sum2.Add(Word64.MultiplyUInt32(k11 + m3, k15 + m7));
			sum3 = sum3.Add(Word64.MultiplyUInt32(k15 + m3, k19 + m7));
			k0 = k8;
			k1 = k9;
			k2 = k10;
			k3 = k11;
			k4 = k12;
			k5 = k13;
			k6 = k14;
			k7 = k15;
			dataOffset += 32;
			keyOffset += 32;
		}
		while ((--blocks) != 0);
		sums[0] = sum0;
		sums[1] = sum1;
		sums[2] = sum2;
		sums[3] = sum3;
	}
	/// <summary>
	/// Big-endian: the byte at offset is the most significant; used for key words.
	/// </summary>
	private static uint ReadBigEndian(byte[] data, int offset)
	{
		return (uint) data[offset] << 24 & 0xff000000 | (uint) data[offset + 1] << 16 & 0xff0000 | (uint) data[offset + 2] << 8 & 0xff00 | data[offset + 3] & ((uint) (0xff));
	}
	/// <summary>
	/// Little-endian: the byte at offset is the least significant; used for message words.
	/// </summary>
	private static uint ReadLittleEndian(byte[] data, int offset)
	{
		return (uint) data[offset + 3] << 24 & 0xff000000 | (uint) data[offset + 2] << 16 & 0xff0000 | (uint) data[offset + 1] << 8 & 0xff00 | data[offset] & ((uint) (0xff));
	}
	/// <summary>
	/// Produces length bytes by encrypting 16-byte blocks with kdfCipher, where byte 7 is index and
	/// byte 15 is a counter starting at 1. Whole blocks are appended, then the leading bytes of one
	/// more block cover any remainder. Example: length 4 encrypts one block with counter 1 and
	/// keeps 4 bytes, while length 1072 uses counters 1 to 67.
	/// </summary>
	private byte[] DeriveKey(int index, int length)
	{
		ByteBuffer output = new ByteBuffer();
		int counter = 1;
		byte[] input = new byte[16];
		byte[] block = new byte[16];
		input[7] = (byte) index;
		input[15] = (byte) counter;
		for (; length >= 16; length -= 16)
		{
			try
			{
				kdfCipher.TransformBlock(input, 0, 16, block, 0);
			}
			 catch (System.Exception ex)
			{
				throw new CryptographicException(ex.Message);
			}
			output.J(block, 0, 16);
			// The counter is stored in one byte; the largest request made here, 1072 bytes, needs
			// 67 blocks.
			input[15] = (byte) ((counter = counter + 1));
		}
		if (length > 0)
		{
			try
			{
				kdfCipher.TransformBlock(input, 0, 16, block, 0);
			}
			 catch (System.Exception ex)
			{
				throw new CryptographicException(ex.Message);
			}
			output.J(block, 0, length);
		}
		return output.B();
	}
}
/// <summary>
/// Describes a cipher with 64-bit blocks and 128-bit keys, defaulting to CBC, no padding and 64
/// rounds. Rounds and variant are copied into each transform at creation, so set them before
/// calling CreateEncryptor or CreateDecryptor, and use the same values in both directions.
/// </summary>
internal class XteaAlgorithm : BlockCipherAlgorithm
{
    private int rounds;
    private int variant;
	public XteaAlgorithm()
	{
		this.LegalKeySizesValue = new KeySizes[]{new KeySizes(128, 128, 0)};
		this.LegalBlockSizesValue = new KeySizes[]{new KeySizes(64, 64, 0)};
		rounds = 64;
		this.BlockSizeValue = 64;
		this.FeedbackSizeValue = this.BlockSizeValue;
		this.KeySizeValue = 128;
		this.ModeValue = CipherMode.CBC;
		this.PaddingValue = PaddingMode.None;
	}
	public override void GenerateKey()
	{
		this.TT(CryptoHelper2.Rk(this.KeySizeValue / 8));
	}
	public override void GenerateIV()
	{
		this.TQ(CryptoHelper2.Rk(this.BlockSizeValue / 8));
	}
	/// <summary>
	/// No range check is made. The value passes into transforms created later, and DecryptBlock
	/// starts from delta times this count.
	/// </summary>
	public void SetRounds(int value)
	{
		rounds = value;
	}
	public void SetVariant(int value)
	{
		variant = value;
	}
	public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
	{
		return new XteaDecryptor(key, iv, this.ModeValue, this.PaddingValue, this.rounds, variant, this.FeedbackSizeValue);
	}
	public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
	{
		return new XteaEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.rounds, variant, this.FeedbackSizeValue);
	}
}
/// <summary>
/// Loads the first 16 key bytes once as four big-endian words; wT encrypts the 8-byte buffer bhk in
/// place.
/// </summary>
internal sealed class XteaEncryptor : BlockCipherTransform
{
    private int variant;
    private uint[] keyWords = new uint[4];
    /// <summary>
    /// The constructor argument always replaces this 32.
    /// </summary>
    private int rounds = 32;
    internal XteaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds, int variant, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
    {
        XteaCore.LoadKeyWords(key, this.keyWords);
        this.rounds = rounds;
        this.variant = variant;
        this.bhh = true;
        this.bhi = true;
    }
	protected override void wT()
	{
		XteaCore.EncryptBlock(this.bhk, keyWords, this.rounds, this.variant);
	}
}
/// <summary>
/// Mirrors XteaEncryptor, but wp picks the block routine by mode.
/// </summary>
internal sealed class XteaDecryptor : BlockCipherDecryptTransform
{
    private int variant;
    private uint[] keyWords = new uint[4];
    private int rounds = 32;
    internal XteaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds, int variant, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
    {
        XteaCore.LoadKeyWords(key, this.keyWords);
        this.rounds = rounds;
        this.variant = variant;
        this.bhh = true;
        this.bhi = true;
    }
	protected override void wp()
	{
		// CFB and OFB build their keystream by encrypting, so decryption in those modes still
		// calls EncryptBlock; other modes invert the block.
		if (this.bhm == CipherMode.CFB || this.bhm == CipherMode.OFB)
		{
			XteaCore.EncryptBlock(this.bhk, this.keyWords, this.rounds, this.variant);
		}
		else
		{
			XteaCore.DecryptBlock(this.bhk, this.keyWords, this.rounds, this.variant);
		}
	}
}
/// <summary>
/// Static big-endian block routines. EncryptBlock and DecryptBlock must use the same key words,
/// rounds and variant to round-trip.
/// </summary>
internal sealed class XteaCore : XteaAlgorithm
{
    private static uint ReadUInt32(byte[] data, int offset)
    {
        return (uint) data[offset] << 24 & 0xff000000 | (uint) data[offset + 1] << 16 & 0xff0000 | (uint) data[offset + 2] << 8 & 0xff00 | data[offset + 3] & ((uint) (0xff));
    }
    private static void WriteUInt32(uint value, byte[] data, int offset)
    {
        data[offset] = (byte) (value >> 24);
        data[offset + 1] = (byte) (value >> 16);
        data[offset + 2] = (byte) (value >> 8);
        data[offset + 3] = (byte) value;
    }
	/// <summary>
	/// key needs at least 16 bytes; keyWords receives four big-endian words.
	/// </summary>
	internal static void LoadKeyWords(byte[] key, uint[] keyWords)
	{
		for (int i = 0; i < 4; i++)
		{
			keyWords[i] = ReadUInt32(key, i * 4);
		}
	}
    /// <summary>
    /// Each round updates v0 with the key word picked by sum &amp; 3, adds delta to sum, then
    /// updates v1 with the word picked by (sum &gt;&gt; 11) &amp; 3. Example: in the first round,
    /// v0 uses keyWords[0], and once sum becomes delta, v1 uses keyWords[3].
    /// </summary>
    internal static void EncryptBlock(byte[] block, uint[] keyWords, int rounds, int variant)
    {
        const uint delta = 0x9E3779B9;
        uint sum = 0;
        uint v0 = ReadUInt32(block, 0);
        uint v1 = ReadUInt32(block, 4);
        // The variants group the mix differently. Variant 0 computes (v << 4) ^ ((v >> 5) + v) ^
        // (sum + key), because + binds tighter than << and ^ in C#. Any other variant computes
        // (((v << 4) ^ (v >> 5)) + v) ^ (sum + key).
        if (variant == 0)
        {
            for (int i = 0; i < rounds; ++i)
            {
                v0 = v0 + (v1 << 4 ^ (v1 >> 5) + v1 ^ sum + keyWords[sum & 3]);
                sum += delta;
                v1 = v1 + (v0 << 4 ^ (v0 >> 5) + v0 ^ sum + keyWords[sum >> 11 & 3]);
            }
        }
        else
        {
            for (int i = 0; i < rounds; ++i)
            {
                v0 = v0 + ((v1 << 4 ^ v1 >> 5) + v1 ^ sum + keyWords[sum & 3]);

                sum += delta;
                v1 = v1 + ((v0 << 4 ^ v0 >> 5) + v0 ^ sum + keyWords[sum >> 11 & 3]);
            }
        }
        WriteUInt32(v0, block, 0);
        WriteUInt32(v1, block, 4);
    }
    internal static void DecryptBlock(byte[] block, uint[] keyWords, int rounds, int variant)
    {
        const uint delta = 0x9E3779B9;
        // Starts sum where EncryptBlock leaves it, delta times rounds modulo 2^32; the 32-round
        // literal equals that product. The rounds then undo in reverse: v1 first with (sum >> 11)
        // & 3, then sum -= delta, then v0 with sum & 3.
        uint sum = rounds == 32 ? 0xC6EF3720 : (uint)(delta * rounds);
        uint v0 = ReadUInt32(block, 0);
        uint v1 = ReadUInt32(block, 4);
        if (variant == 0)
        {
            for (int i = 0; i < rounds; ++i)
            {
                v1 = v1 - (v0 << 4 ^ (v0 >> 5) + v0 ^ sum + keyWords[sum >> 11 & 3]);
                sum -= delta;
                v0 = v0 - (v1 << 4 ^ (v1 >> 5) + v1 ^ sum + keyWords[sum & 3]);
            }
        }
        else
        {
            for (int i = 0; i < rounds; ++i)
            {
                v1 = v1 - ((v0 << 4 ^ v0 >> 5) + v0 ^ sum + keyWords[sum >> 11 & 3]);
                sum -= delta;
                v0 = v0 - ((v1 << 4 ^ v1 >> 5) + v1 ^ sum + keyWords[sum & 3]);
            }
        }
        WriteUInt32(v0, block, 0);
        WriteUInt32(v1, block, 4);
    }
}
}
