using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
    /// <summary>
    /// Hashes a message with the framework's algorithms. The algorithm is chosen by number with q
    /// (0 SHA-1, 1 SHA-224, 2 SHA-256, 3 SHA-384, 4 SHA-512, 5 MD5) or by name with u; m and O set
    /// the message, e computes the hash and v returns it, as raw bytes, or as lowercase hex text
    /// when W(true) asked for an encoded hash. C reads ("Name") or sets ("Name=Value") a setting.
    /// </summary>
    internal sealed class MessageDigest
    {
        private static readonly string[] Algorithms = { "SHA1", "SHA224", "SHA256", "SHA384", "SHA512", "MD5" };

        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string algorithm = "SHA1";
        private bool encode;
        private byte[] input = new byte[0];
        private byte[] hash;

        public void q(int algorithm)
        {
            if (algorithm < 0 || algorithm >= Algorithms.Length)
            {
                throw new ArgumentOutOfRangeException("algorithm", "Unknown hash algorithm " + algorithm + ".");
            }
            this.algorithm = Algorithms[algorithm];
        }

        public void u(string algorithm)
        {
            this.algorithm = algorithm.Replace("-", "").ToUpperInvariant();
        }

        public void W(bool encode)
        {
            this.encode = encode;
        }

        public void m(byte[] message)
        {
            input = message ?? new byte[0];
            hash = null;
        }

        public void O(byte[] message)
        {
            m(message);
        }

        public void e()
        {
            byte[] digest;
            switch (algorithm)
            {
                case "SHA1": digest = SHA1.HashData(input); break;
                case "SHA256": digest = SHA256.HashData(input); break;
                case "SHA384": digest = SHA384.HashData(input); break;
                case "SHA512": digest = SHA512.HashData(input); break;
                case "MD5": digest = MD5.HashData(input); break;
                default: throw new NotSupportedException("The hash algorithm " + algorithm + " is not available.");
            }
            hash = encode ? Encoding.ASCII.GetBytes(Convert.ToHexString(digest).ToLowerInvariant()) : digest;
        }

        public byte[] v()
        {
            return hash;
        }

        public string C(string setting)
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
