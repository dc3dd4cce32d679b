namespace SapHana.Metadata
{
    using System;
    
    /// <summary>
    /// Provides an abstraction of an SCRAM-SHA-256 method.
    /// </summary>
    internal sealed class HanaScramSha256Method : HanaAuthMethod
    {
        /// <summary>
        /// The client challenge.
        /// </summary>
        private byte[] clientChallenge;

        /// <summary>
        /// The salt to calculate the password.
        /// </summary>
        private byte[] salt;

        /// <summary>
        /// The server challenge.
        /// </summary>
        private byte[] serverChallenge;

        /// <summary>
        /// The number of iterations to be used.
        /// </summary>
        private int iterations; 

        /// <summary>
        /// Whether to use the PBKDF2 method.
        /// </summary>
        private readonly bool usePbkdf2;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaScramSha256Method"/> class.
        /// </summary>
        /// <param name="boolean">
        /// Whether to use the PBKDF2 method.
        /// </param>
        public HanaScramSha256Method(bool boolean)
        {
            // The flag selects both the method name and how the salted password is derived.
            this.usePbkdf2 = boolean;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaScramSha256Method"/> class.
        /// </summary>
        public HanaScramSha256Method() : this(false)
        {
        }
        

        /// <summary>
        /// Calculates the client challenge.
        /// </summary>
        /// <param name="serverChallenge">
        /// The server challenge.
        /// </param>
        /// <returns>
        /// The client challenge.
        /// </returns>
        internal override byte[] CreateClientProof(byte[] serverChallenge)
        {
            // The client challenge is created once and reused; the proof must use the same bytes
            // that were sent. The argument is not used.
            if (clientChallenge != null)
            {
                return clientChallenge;
            }

            RandomSaltSource saltSource = new RandomSaltSource();
            saltSource.t(64);
            saltSource.u();
            this.clientChallenge = saltSource.O();

            return this.clientChallenge;
        }


        /// <summary>
        /// Sets the accepted parameters from the server.
        /// </summary>
        internal override void ReadServerChallenge(IPacketReader value)
        {
            // Fields come in order: salt, server challenge, then a big-endian iteration count;
            // further fields are read and ignored.
            int count = ByteReader.ReadFieldCount(value);

            for (int index = 0; index < count; index++)
            {
                // A one-byte length prefix limits each field to 255 bytes.
                int length = value.ReadByte();
                byte[] field = value.ReadByteArray(length);

                if (index == 0)
                {
                    this.salt = field;
                }

                if (index == 1)
                {
                    this.serverChallenge = field;
                }

                if (index == 2)
                {
                    // For example, the bytes 00 00 10 00 give 4096 iterations.
                    this.iterations = BinaryReaderBase.GetInt32BE(field, 0);
                }
            }
        }

        /// <summary>
        /// Returns the method name.
        /// </summary>
        /// <returns>
        /// The method name.
        /// </returns>
        internal override string GetMethodName()
        {
            if (usePbkdf2)
            {
                // The name is the key in the authentication step's method map, so the two variants
                // must differ.
                return "SCRAMPBKDF2SHA256";
            }
            else
            {
                return "SCRAMSHA256";
            }
        }
        

        /// <summary>
        /// Calculates the client proof for the password.
        /// </summary>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <returns>
        /// The client proof.
        /// </returns>
        internal override byte[] CreateInitialResponse(string password)
        {
            // The UTF-8 bytes are used only without PBKDF2; the PBKDF2 path takes the password
            // string.
            byte[] text = StringUtil.Hr(password, "utf-8");
            int count = 1;

            // Layout: a 2-byte count, then per proof a length byte of 32 and 32 proof bytes; with
            // count 1 that is 35 bytes, the proof starting at offset 3.
            byte[] response = new byte[2 + 33 * count];
            ByteWriter.WriteShortBE(response, 0, count);

            for (int loop = 0; loop < count; loop++)
            {
                // Needs the salt and server challenge from ReadServerChallenge and a client
                // challenge from CreateClientProof; any of them null throws.
                byte[] clientKey = ComputeClientProof(this.salt, password, text, this.clientChallenge, this.serverChallenge, this.usePbkdf2, this.iterations);

                response[2 + loop * 33] = 32;
                // The offset is 3 + 33 * loop; a proof longer than 32 bytes would spill past its
                // slot.
                Buffer.BlockCopy(clientKey, 0, response, 2 + loop + 1 + loop * 32, clientKey.Length);
            }

            return response;
        }


        /// <summary>
        /// Returns the server challenge.
        /// </summary>
        /// <returns>
        /// The server challenge.
        /// </returns>
        internal override byte[] GetServerSignature()
        {
            return this.serverChallenge;
        }

        /// <summary>
        /// Generates a client proof using the given information.
        /// </summary>
        /// <param name="salt">
        /// The salt.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="passwordBytes">
        /// The password encoded in UTF-8.
        /// </param>
        /// <param name="clientChallenge">
        /// The client challenge (generated by client).
        /// </param>
        /// <param name="serverChallenge">
        /// The server challenge.
        /// </param>
        /// <param name="usePbkdf2">
        /// Whether to use the PBKDF2 method.
        /// </param>
        /// <param name="iterations">
        /// The number of PBKDF2 iterations.
        /// </param>
        /// <returns>
        /// The client proof.
        /// </returns>
        internal static byte[] ComputeClientProof(byte[] salt, string password, byte[] passwordBytes, byte[] clientChallenge, byte[] serverChallenge, bool usePbkdf2, int iterations)
        {
            MessageDigest digest = new MessageDigest();
            digest.q(2);
            digest.W(false);

            int saltLength = salt.Length;
            int clientLength = clientChallenge.Length;
            int serverLength = serverChallenge.Length;

            byte[] saltedPassword = null;
            if (usePbkdf2)
            {
                // 256 bits gives a 32-byte salted password.
                saltedPassword = DerivePbkdf2(salt, password, iterations, 256);
            }
            else
            {
                saltedPassword = ComputeHmac(salt, passwordBytes, digest);
            }

            // clientKey is derived from the salted password, and storedKey from clientKey, with
            // the same digest object.
            digest.m(saltedPassword);
            digest.e();
            byte[] clientKey = digest.v();

            digest.m(clientKey);
            digest.e();
            byte[] storedKey = digest.v();

            // The order is salt, server challenge, client challenge; for example, a 16-byte salt
            // and 48-byte server challenge put the client challenge at offset 64.
            byte[] bytes = new byte[saltLength + clientLength + serverLength];
            Buffer.BlockCopy(salt, 0, bytes, 0, saltLength);
            Buffer.BlockCopy(serverChallenge, 0, bytes, saltLength, serverLength);
            Buffer.BlockCopy(clientChallenge, 0, bytes, saltLength + serverLength, clientLength);

            // The stored key is the HMAC key and the concatenated bytes are the data.
            byte[] clientSignature = ComputeHmac(bytes, storedKey, digest);
            byte[] proof = new byte[clientSignature.Length];

            // Proof byte i is signature byte i XOR clientKey byte i; clientKey must be at least as
            // long as the signature.
            for (int loop = clientSignature.Length - 1; loop >= 0; loop--)
            {
                proof[loop] = (byte)(clientSignature[loop] ^ clientKey[loop]);
            }

            return proof;
        }

        /// <summary>
        /// Calculates the PBKDF2.
        /// </summary>
        /// <param name="salt">
        /// The salt.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="iterations">
        /// The number of iterations to calculate.
        /// </param>
        /// <param name="keyBits">
        /// The size of the resulted key in bits.
        /// </param>
        /// <returns>
        /// The bytes.
        /// </returns>
        private static byte[] DerivePbkdf2(byte[] salt, string password, int iterations, int keyBits)
        {
            Pbkdf2Generator generator = new Pbkdf2Generator();
            generator.L(2);
            generator.G(1);
            generator.J(keyBits);
            generator.q(salt);
            generator.t(password);
            generator.v(iterations);
            generator.u();

            return generator.n();
        }
        

        /// <summary>
        /// Calculates the HMAC.
        /// </summary>
        /// <param name="data">
        /// The bytes to be processed.
        /// </param>
        /// <param name="key">
        /// The key bytes.
        /// </param>
        /// <param name="digest">
        /// The hash method.
        /// </param>
        /// <returns>
        /// The message authentication code.
        /// </returns>
        private static byte[] ComputeHmac(byte[] data, byte[] key, MessageDigest digest)
        {
            // Following HMAC, a key longer than the 64-byte block is first hashed down.
            if (key.Length > 64)
            {
                digest.O(key);
                digest.e();
                key = digest.v();
            }

            byte[] innerPad = new byte[64];
            byte[] outerPad = new byte[64];

            int index = 0;
            for (; index < 64; index++)
            {
                // 54 and 92 are the HMAC inner and outer pad bytes, 0x36 and 0x5C.
                innerPad[index] = 54;
                outerPad[index] = 92;
            }

            // Only the first key.Length bytes are mixed in; the rest keep the pad value, as if the
            // key were zero-padded.
            index = key.Length - 1;
            for (; index >= 0; index--)
            {
                innerPad[index] ^= key[index];
                outerPad[index] ^= key[index];
            }

            // The inner hash covers the inner pad followed by the data; the outer hash covers the
            // outer pad followed by the inner hash.
            byte[] buffer = new byte[data.Length + 64];
            Buffer.BlockCopy(innerPad, 0, buffer, 0, 64);
            Buffer.BlockCopy(data, 0, buffer, 64, data.Length);
            digest.m(buffer);
            digest.e();
            data = digest.v();

            buffer = new byte[data.Length + 64];
            Buffer.BlockCopy(outerPad, 0, buffer, 0, 64);
            Buffer.BlockCopy(data, 0, buffer, 64, data.Length);
            digest.m(buffer);
            digest.e();

            return digest.v();
        }
    }
}
