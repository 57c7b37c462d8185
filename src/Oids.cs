using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Security;

namespace TimeStampClient
{
    /// <summary>
    /// Hash algorithm OIDs, hashing, random data and the readable names of OIDs.
    /// </summary>
    public static class Oids
    {
        /// <summary>
        /// The names are the items of the hash algorithm combo box, and .NET's names as well.
        /// </summary>
        private static readonly Dictionary<string, string> HashOids = new Dictionary<string, string>
        {
            { "SHA1", "1.3.14.3.2.26" },
            { "SHA256", "2.16.840.1.101.3.4.2.1" },
            { "SHA384", "2.16.840.1.101.3.4.2.2" },
            { "SHA512", "2.16.840.1.101.3.4.2.3" }
        };

        /// <summary>
        /// Returns null for a name that is not in the list.
        /// </summary>
        public static string HashOid(string name)
        {
            string oid;
            return name != null && HashOids.TryGetValue(name, out oid) ? oid : null;
        }

        public static HashAlgorithm CreateHash(string oid)
        {
            var name = HashOids.FirstOrDefault(kv => kv.Value == oid).Key;
            if (name == null)
                throw new NotSupportedException("Unsupported hash algorithm: " + Name(oid));
            return HashAlgorithm.Create(name);
        }

        public static byte[] Hash(string oid, byte[] data)
        {
            using (var h = CreateHash(oid))
                return h.ComputeHash(data);
        }

        public static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// The name of a hash, signature algorithm or curve OID; the OID itself when unknown.
        /// </summary>
        public static string Name(string oid)
        {
            try
            {
                var id = new DerObjectIdentifier(oid);
                return DigestUtilities.GetAlgorithmName(id) ?? SignerUtilities.GetEncodingName(id) ??
                    ECNamedCurveTable.GetName(id) ?? new Oid(oid).FriendlyName ?? oid;
            }
            catch
            {
                return oid;
            }
        }

        public static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static X509Certificate2 LoadCert(byte[] der)
        {
            return new X509Certificate2(der);
        }
    }
}
