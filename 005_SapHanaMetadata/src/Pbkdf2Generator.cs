using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
    /// <summary>
    /// Derives a key from a password with the framework's PBKDF2: L picks the HMAC hash by the
    /// numbers MessageDigest uses (0 SHA-1, 2 SHA-256, 3 SHA-384, 4 SHA-512), G the derivation
    /// function (1, PBKDF2, is the only one), J the key length in bits, q the salt, t the password
    /// and v the iteration count; u derives the key and n returns it. A reads ("Name") or sets
    /// ("Name=Value") a setting.
    /// </summary>
    internal sealed class Pbkdf2Generator
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int hashAlgorithm = 2;
        private int function = 1;
        private int keyBits = 256;
        private byte[] salt = new byte[0];
        private string password = "";
        private int iterations = 10000;
        private byte[] key;

        public void L(int algorithm)
        {
            hashAlgorithm = algorithm;
        }

        public void G(int function)
        {
            this.function = function;
        }

        public void J(int bits)
        {
            keyBits = bits;
        }

        public void q(byte[] salt)
        {
            this.salt = salt ?? new byte[0];
        }

        public void t(string password)
        {
            this.password = password ?? "";
        }

        public void v(int iterations)
        {
            this.iterations = iterations;
        }

        public void u()
        {
            if (function != 1)
            {
                throw new NotSupportedException("Only PBKDF2 (1) is available as key derivation function, not " + function + ".");
            }
            HashAlgorithmName name;
            switch (hashAlgorithm)
            {
                case 0: name = HashAlgorithmName.SHA1; break;
                case 2: name = HashAlgorithmName.SHA256; break;
                case 3: name = HashAlgorithmName.SHA384; break;
                case 4: name = HashAlgorithmName.SHA512; break;
                default: throw new NotSupportedException("The hash algorithm " + hashAlgorithm + " is not available for PBKDF2.");
            }
            key = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, name, (keyBits + 7) / 8);
        }

        public byte[] n()
        {
            return key;
        }

        public string A(string setting)
        {
            int equals = setting.IndexOf('=');
            if (equals < 0)
            {
                string value;
                return settings.TryGetValue(setting.Trim(), out value) ? value : "";
            }
            settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1);
            return "";
        }
    }
}
