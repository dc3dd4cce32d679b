/*
 * Encrypts or decrypts one stream with AES-256 in CBC mode with zero padding. It also writes and
 * parses the small property record that holds the key-derivation cycle count, the salt and the IV
 * prefix. The constructor fills the first eight IV bytes with random data. Code uses whatever key
 * is currently set, either given through SetPassword or derived by GetNumStreams from the base
 * description text with repeated SHA-256 rounds. Code reads 16-byte blocks from input stream 0 and
 * writes the transformed bytes to output stream 0, and cryptographic errors are rethrown wrapped
 * in ArchiveException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
    internal sealed class AesCoder : Coder
    {
        private bool encode;
        private byte[] key;
        /// <summary>
        /// Salt length in bytes. It is zero unless SetProperties reads a nonzero size, and when it
        /// is zero GetProperties writes no salt bytes.
        /// </summary>
        private int saltSize;
        /// <summary>
        /// AES block length in bytes; both Code buffers and the read loop use it.
        /// </summary>
        private int blockSize = 16;
        /// <summary>
        /// Base-2 logarithm of the hash rounds run by GetNumStreams: 19 gives 524288 rounds.
        /// GetProperties sets it back to 19 before writing.
        /// </summary>
        private int numCyclesPower = 19;
        /// <summary>
        /// The full 16-byte CBC IV. Only the first ivSize bytes are random or stored; the rest are
        /// kept at zero.
        /// </summary>
        private byte[] iv = new byte[16];
        /// <summary>
        /// Number of leading IV bytes that are generated and written into the property record.
        /// </summary>
        private int ivSize = 8;
        private byte[] salt = ConnectionContext.h;

        /// <summary>
        /// The base id is the one MethodNameLookup names AES256. IV generation runs here, so each
        /// instance starts with its own random IV prefix.
        /// </summary>
        public AesCoder(bool encode) : base(116459265L)
        {
            this.encode = encode;
            try
            {
                GenerateIv();
            }
            catch (CryptographicException ex)
            {
                throw new ArchiveException(ex);
            }
        }

        public override void Code()
        {
            IInputStream input = GetInStream(0);
            IOutputStream output = GetOutStream(0);
            try
            {
                // The algorithm is configured on each call with CBC mode, the current iv array,
                // the current key and zero padding, before the encryptor or decryptor is created.
                SymmetricAlgorithm symmetricAlgorithm = CryptoHelper2.Qi("AES256");
                CryptoHelper2.W(symmetricAlgorithm, CipherMode.CBC);
                CryptoHelper2.t(symmetricAlgorithm, iv);
                CryptoHelper2.A(symmetricAlgorithm, key);
                CryptoHelper2.u(symmetricAlgorithm, PaddingMode.Zeros);
                ICryptoTransform cryptoTransform = null;
                if (encode)
                {
                    cryptoTransform = symmetricAlgorithm.CreateEncryptor();
                }
                else
                {
                    cryptoTransform = symmetricAlgorithm.CreateDecryptor();
                }
                // array holds one block read from input, and array2 receives the transformed
                // block.
                byte[] array = new byte[blockSize];
                byte[] array2 = new byte[blockSize];
                int num = input.Read(array, 0, blockSize);
                // Only reads that fill a whole 16-byte block go through TransformBlock, and the
                // first shorter read is treated as the tail. For example, a 40-byte input gives
                // two full blocks and an 8-byte tail.
                while (num == blockSize)
                {
                    int num2 = 0;
                    try
                    {
                        num2 = cryptoTransform.TransformBlock(array, 0, num, array2, 0);
                    }
                    catch (Exception ex)
                    {
                        throw new ArchiveException(ex);
                    }
                    output.Write(array2, 0, num2);
                    num = input.Read(array, 0, blockSize);
                }
                // A tail of 1 to 15 bytes goes through TransformFinalBlock; when encrypting, zero
                // padding makes the 8-byte tail 16 output bytes. If the input length is a multiple
                // of 16, the last read returns 0 and this branch is skipped.
                if (num > 0)
                {
                    try
                    {
                        array2 = cryptoTransform.TransformFinalBlock(array, 0, num);
                    }
                    catch (Exception ex2)
                    {
                        throw new ArchiveException(ex2);
                    }
                    output.Write(array2, 0, array2.Length);
                }
            }
            catch (CryptographicException ex3)
            {
                throw new ArchiveException(ex3);
            }
        }

        public override bool IsFilter()
        {
            return true;
        }

        /// <summary>
        /// The record layout is as follows. A flags byte holds the cycle power in its low six bits,
        /// salt-present in bit 7 and IV-present in bit 6. If either is present, a second byte holds
        /// (saltSize-1) in the high nibble and (ivSize-1) in the low nibble, followed by the salt
        /// bytes and the IV bytes. With saltSize 0 and ivSize 8 this gives 19|64 = 83, then 7, then
        /// 8 IV bytes: 10 bytes in all.
        /// </summary>
        public override byte[] GetProperties()
        {
            // IV bytes past ivSize are zeroed, so the cipher uses exactly the stored prefix
            // followed by zeros, which is what SetProperties rebuilds when decoding.
            for (int i = ivSize; i < iv.Length; i++)
            {
                iv[i] = 0;
            }
            numCyclesPower = 19;
            MemoryBuffer2 buffer = new MemoryBuffer2();
            byte value = (byte)(numCyclesPower | ((saltSize == 0) ? 0 : 1) << 7 | ((ivSize == 0) ? 0 : 1) << 6);
            buffer.ww(value);
            // With neither salt nor IV, the record is the single flags byte.
            if (saltSize == 0 && ivSize == 0)
            {
                return buffer.u();
            }
            int num = (saltSize == 0) ? 0 : (saltSize - 1);
            int num2 = (ivSize == 0) ? 0 : (ivSize - 1);
            byte value2 = (byte)(num << 4 | num2);
            buffer.ww(value2);
            if (saltSize > 0)
            {
                buffer.Yh(salt, 0, saltSize);
            }
            if (ivSize > 0)
            {
                buffer.Yh(iv, 0, ivSize);
            }
            return buffer.u();
        }

        /// <summary>
        /// Parses the layout that GetProperties writes; each size is its flag bit plus its nibble.
        /// For example, 83 followed by 7 gives cycle power 19, salt size 0 and IV size 1+7 = 8.
        /// Salt and IV are cleared first, so any byte not read from data stays zero.
        /// </summary>
        public override void SetProperties(byte[] data)
        {
            saltSize = 0;
            numCyclesPower = 0;
            for (int i = 0; i < salt.Length; i++)
            {
                salt[i] = 0;
            }
            for (int j = 0; j < iv.Length; j++)
            {
                iv[j] = 0;
            }
            int num = 0;
            // Null or empty data is rejected before any byte is read.
            if (data == null || data.Length < 1)
            {
                throw new ArchiveException("AES properties invalid");
            }
            byte first = data[num];
            numCyclesPower = (first & 63);
            // When both flag bits are clear, only the cycle power is taken and no second byte is
            // needed.
            if ((first & 192) == 0)
            {
                return;
            }
            saltSize = (first >> 7 & 1);
            ivSize = (first >> 6 & 1);
            num++;
            if (data.Length < 2)
            {
                throw new ArchiveException("AES properties invalid");
            }
            byte second = data[num];
            saltSize += second >> 4;
            ivSize += second & 15;
            num++;
            // Sizes larger than the arrays, or a record too short for its own salt and IV, are
            // rejected before copying. For example, IV size 8 with no salt needs at least 2 + 8
            // bytes.
            if (saltSize > salt.Length || ivSize > iv.Length || num + saltSize + ivSize > data.Length)
            {
                throw new ArchiveException("AES properties invalid");
            }
            for (int k = 0; k < saltSize; k++)
            {
                salt[k] = data[num];
                num++;
            }
            for (int l = 0; l < ivSize; l++)
            {
                iv[l] = data[num];
                num++;
            }
        }

        /// <summary>
        /// Fills the first ivSize IV bytes from the platform random generator; the other IV bytes
        /// keep their current value.
        /// </summary>
        private void GenerateIv()
        {
            byte[] array = new byte[ivSize];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(array);
            }
            for (int k = 0; k < ivSize; k++)
            {
                iv[k] = array[k];
            }
        }

        /// <summary>
        /// Stores the given array itself, not a copy, as the key that Code passes to the cipher.
        /// </summary>
        public void SetPassword(byte[] value)
        {
            key = value;
        }

        /// <summary>
        /// Returns the current key array itself.
        /// </summary>
        public byte[] ValidateOutputs()
        {
            return key;
        }

        /// <summary>
        /// Derives the key by feeding SHA-256, 2^numCyclesPower times, the UTF-16LE bytes of the
        /// base description followed by an 8-byte little-endian round counter. With the default
        /// power 19 that is 524288 rounds, with the counter running 0, 1, 2 and so on. The helper
        /// result on the finished hash replaces any key set earlier.
        /// </summary>
        public void GetNumStreams()
        {
            HashAlgorithm hashAlgorithm = CryptoHelper2.Qz("sha256");
            byte[] array = null;
            array = Encoding.Unicode.GetBytes(this.description);
            byte[] array2 = null;
            // array2 only receives the copy that TransformBlock writes and is never read. It must
            // be at least as long as the larger input, which is the description bytes or the
            // 8-byte counter.
            if (array.Length > 8)
            {
                array2 = new byte[array.Length];
            }
            else
            {
                array2 = new byte[8];
            }
            long num = 1 << this.numCyclesPower;
            byte[] array3 = new byte[8];
            long num2 = 0L;
            while (num2 < num)
            {
                hashAlgorithm.TransformBlock(array, 0, array.Length, array2, 0);
                hashAlgorithm.TransformBlock(array3, 0, 8, array2, 0);
                // Increments the counter as a little-endian integer: a byte is bumped, and the
                // loop continues only if it wrapped to zero. For example, FF 00 becomes 00 01.
                for (int i = 0; i < 8; i++)
                {
                    array3[i]++;
                    if (array3[i] != 0)
                    {
                        break;
                    }
                }
                num2 += 1L;
            }
            // A zero-length final block completes the hash without adding more data.
            hashAlgorithm.TransformFinalBlock(ConnectionContext.h, 0, 0);
            key = CryptoHelper2.QP(hashAlgorithm);
        }
    }
}
