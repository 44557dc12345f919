using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Evrelix.Security
{
    /// <summary>
    /// A unique id that carries its creation time: 8 bytes of UTC ticks followed by 16 random bytes.
    /// </summary>
    public sealed class FSCID
    {
        /// <summary>
        /// Length of the id in bytes.
        /// </summary>
        public const int Length = 24;

        private byte[] _bytes;

        /// <summary>
        /// Makes a new unique id stamped with the current time.
        /// </summary>
        public FSCID()
        {
            _bytes = new byte[Length];
            Array.Copy(BitConverter.GetBytes(DateTime.UtcNow.Ticks), _bytes, 8);
            Array.Copy(Guid.NewGuid().ToByteArray(), 0, _bytes, 8, 16);
        }

        /// <summary>
        /// Rebuilds an id from the bytes ToByteArray returned.
        /// </summary>
        public FSCID(byte[] bytes)
        {
            if (bytes == null || bytes.Length != Length)
            {
                throw new ArgumentException("bytes must hold " + Length + " bytes.");
            }

            _bytes = (byte[])bytes.Clone();
        }

        /// <summary>
        /// Rebuilds an id from the text ToString returned.
        /// </summary>
        public FSCID(string id)
            : this(Conversion.Base16.StringToBytes(id))
        {
        }

        /// <summary>
        /// Gets the time the id was made, in coordinated universal time.
        /// </summary>
        public DateTime CreationTime
        {
            get { return new DateTime(BitConverter.ToInt64(_bytes, 0), DateTimeKind.Utc); }
        }

        /// <summary>
        /// Overwrites the id with zeros.
        /// </summary>
        public void Clear()
        {
            Hashes.Clear(_bytes);
        }

        /// <summary>
        /// Returns 16 bytes derived from the id.
        /// </summary>
        public byte[] GetHash128()
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return md5.ComputeHash(_bytes);
            }
        }

        public byte[] ToByteArray()
        {
            return (byte[])_bytes.Clone();
        }

        public override string ToString()
        {
            return Conversion.Base16.BytesToString(_bytes);
        }
    }

    /// <summary>
    /// Hash schemes and keyed hashes.
    /// </summary>
    public class Hashes
    {
        public enum HashScheme
        {
            None,
            CRC32,
            MD5,
            Sha256,
            Sha512
        }

        /// <summary>
        /// Returns how many bytes a hash of the scheme holds.
        /// </summary>
        public static int GetHashSchemeByteLength(HashScheme hashScheme)
        {
            switch (hashScheme)
            {
                case HashScheme.CRC32: return 4;
                case HashScheme.MD5: return 16;
                case HashScheme.Sha256: return 32;
                case HashScheme.Sha512: return 64;
                default: return 0;
            }
        }

        /// <summary>
        /// Overwrites the array with zeros.
        /// </summary>
        public static void Clear(byte[] data)
        {
            if (data != null)
            {
                Array.Clear(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Compares the contents of two arrays; false when either is null.
        /// </summary>
        public static bool Equals(byte[] data1, byte[] data2)
        {
            if (data1 == null || data2 == null || data1.Length != data2.Length)
            {
                return false;
            }

            // Collections.Equals compares the bytes; it refuses empty arrays, which are equal here.
            return data1.Length == 0 || Collections.Equals(data1, data2);
        }

        private static byte[] Keyed(HashAlgorithm plain, HMAC keyed, byte[] data, byte[] key)
        {
            HashAlgorithm algorithm = plain;

            // An empty key gives the plain hash.
            if (key != null && key.Length > 0)
            {
                keyed.Key = key;
                algorithm = keyed;
            }

            using (plain)
            using (keyed)
            {
                return algorithm.ComputeHash(data);
            }
        }

        public sealed class CRC32
        {
            private static readonly uint[] _table = CreateTable();

            private static uint[] CreateTable()
            {
                uint[] table = new uint[256];

                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;

                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }

                    table[n] = c;
                }

                return table;
            }

            /// <summary>
            /// Returns the CRC-32 of the data, most significant byte first.
            /// </summary>
            public static byte[] GetHash(byte[] data)
            {
                uint crc = 0xFFFFFFFF;

                foreach (byte b in data)
                {
                    crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
                }

                crc ^= 0xFFFFFFFF;
                return new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
            }
        }

        public sealed class MD5
        {
            public static byte[] GetHash(byte[] data, byte[] key)
            {
                return Keyed(System.Security.Cryptography.MD5.Create(), new HMACMD5(), data, key);
            }
        }

        public sealed class Sha256
        {
            public static byte[] GetHash(byte[] data, byte[] key)
            {
                return Keyed(SHA256.Create(), new HMACSHA256(), data, key);
            }

            /// <summary>
            /// Hashes the text's UTF-8 bytes.
            /// </summary>
            public static byte[] GetHash(string text, byte[] key)
            {
                return GetHash(Encoding.UTF8.GetBytes(text), key);
            }
        }

        public sealed class Sha512
        {
            public static byte[] GetHash(byte[] data, byte[] key)
            {
                return Keyed(SHA512.Create(), new HMACSHA512(), data, key);
            }
        }
    }

    /// <summary>
    /// Encryption schemes and the AES-256 cipher.
    /// </summary>
    public class Encryption
    {
        public enum EncryptionScheme
        {
            None,
            Aes256
        }

        public enum EncryptionOption
        {
            NotEncrypted = 0,
            Encrypted
        }

        /// <summary>
        /// AES-256 in CBC mode; the 256-bit key is the SHA-256 of the key bytes given.
        /// </summary>
        public sealed class Aes256
        {
            private static void Transform(MemoryStream inStream, MemoryStream outStream, byte[] key, byte[] iv, bool encrypt)
            {
                using (Aes aes = Aes.Create())
                using (SHA256 sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(key);
                    aes.IV = iv;

                    using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    {
                        byte[] input = inStream.ToArray();
                        byte[] output = transform.TransformFinalBlock(input, 0, input.Length);
                        outStream.Write(output, 0, output.Length);
                    }
                }
            }

            public static void EncryptMemoryStream(MemoryStream inStream, MemoryStream outStream, byte[] key, byte[] iv)
            {
                Transform(inStream, outStream, key, iv, true);
            }

            public static void DecryptMemoryStream(MemoryStream inStream, MemoryStream outStream, byte[] key, byte[] iv)
            {
                Transform(inStream, outStream, key, iv, false);
            }

            /// <summary>
            /// Compresses with the scheme given, then encrypts.
            /// </summary>
            public static void CompressAndEncryptMemoryStream(MemoryStream inStream, MemoryStream outStream, byte[] key, byte[] iv, Evrelix.IO.Compression.CompressionScheme compressionScheme, Evrelix.IO.Compression.CompressionOption compressionOption)
            {
                if (compressionScheme != Evrelix.IO.Compression.CompressionScheme.Lzma)
                {
                    throw new ArgumentException("compressionScheme must be 'Lzma'.");
                }

                using (MemoryStream compressed = new MemoryStream())
                {
                    Evrelix.IO.Compression.Lzma.CompressMemoryStream(inStream, compressed, compressionOption);
                    EncryptMemoryStream(compressed, outStream, key, iv);
                }
            }

            /// <summary>
            /// Decrypts, then decompresses with the scheme given.
            /// </summary>
            public static void DecryptAndDecompressMemoryStream(MemoryStream inStream, MemoryStream outStream, byte[] key, byte[] iv, Evrelix.IO.Compression.CompressionScheme compressionScheme)
            {
                if (compressionScheme != Evrelix.IO.Compression.CompressionScheme.Lzma)
                {
                    throw new ArgumentException("compressionScheme must be 'Lzma'.");
                }

                using (MemoryStream compressed = new MemoryStream())
                {
                    DecryptMemoryStream(inStream, compressed, key, iv);
                    Evrelix.IO.Compression.Lzma.DecompressMemoryStream(compressed, outStream);
                }
            }
        }
    }

    /// <summary>
    /// A role that protects resources with a password.
    /// </summary>
    public sealed class CompactRoleInfo
    {
        private readonly SortedDictionary<string, string> _resources = new SortedDictionary<string, string>(StringComparer.Ordinal);

        internal CompactRoleInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Base16 SHA-256 of the password's UTF-8 bytes.
        /// </summary>
        internal string PasswordHash { get; set; }

        internal bool CanRead { get; set; }

        internal bool CanUpdate { get; set; }

        internal bool CanRemove { get; set; }

        internal bool Contains(string kiri)
        {
            return _resources.ContainsKey(kiri);
        }

        public string[] GetResources()
        {
            string[] result = new string[_resources.Count];
            _resources.Keys.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Adds a resource to this role; a resource belongs to one role of its owner at most.
        /// </summary>
        public void Add(string kiri, CompactRolesManager owner)
        {
            if (string.IsNullOrEmpty(kiri))
            {
                throw new ArgumentException("kiri is null or empty.");
            }

            string role = owner == null ? null : owner.GetResourceRole(kiri);

            if (role != null && role != Name)
            {
                throw new ArgumentException("'" + kiri + "' belongs to role '" + role + "'.");
            }

            _resources[kiri] = kiri;
        }

        public bool Remove(string kiri)
        {
            return _resources.Remove(kiri);
        }
    }

    /// <summary>
    /// The roles that protect a volume's resources.
    /// </summary>
    /// <remarks>
    /// Serialized form, which Deserialize also takes:
    /// &lt;CompactRolesManager&gt;&lt;Role name="" password="Base16 SHA-256 of the password"
    /// canRead="false" canUpdate="false" canRemove="false"&gt;&lt;Resource&gt;kiri&lt;/Resource&gt;&lt;/Role&gt;&lt;/CompactRolesManager&gt;
    /// </remarks>
    public sealed class CompactRolesManager
    {
        private readonly SortedDictionary<string, CompactRoleInfo> _roles = new SortedDictionary<string, CompactRoleInfo>(StringComparer.Ordinal);

        public CompactRoleInfo this[string role]
        {
            get { return _roles.ContainsKey(role) ? _roles[role] : null; }
        }

        public bool Contains(string role)
        {
            return _roles.ContainsKey(role);
        }

        public bool ContainsResource(string kiri)
        {
            return GetResourceRole(kiri) != null;
        }

        /// <summary>
        /// Returns the name of the role that holds the resource, or null.
        /// </summary>
        public string GetResourceRole(string kiri)
        {
            foreach (CompactRoleInfo role in _roles.Values)
            {
                if (role.Contains(kiri))
                {
                    return role.Name;
                }
            }

            return null;
        }

        public bool CanReadResource(string kiri)
        {
            return !ContainsResource(kiri) || this[GetResourceRole(kiri)].CanRead;
        }

        public bool CanUpdateResource(string kiri)
        {
            return !ContainsResource(kiri) || this[GetResourceRole(kiri)].CanUpdate;
        }

        public bool CanRemoveResource(string kiri)
        {
            return !ContainsResource(kiri) || this[GetResourceRole(kiri)].CanRemove;
        }

        /// <summary>
        /// Checks the password against the stored hash of the resource's role.
        /// </summary>
        public bool ValidateResource(string kiri, string password)
        {
            if (!ContainsResource(kiri) || password == null)
            {
                return false;
            }

            byte[] stored = Conversion.Base16.StringToBytes(this[GetResourceRole(kiri)].PasswordHash);
            return Hashes.Equals(Hashes.Sha256.GetHash(password, null), stored);
        }

        /// <summary>
        /// Returns a hash of the roles keyed with the volume id.
        /// </summary>
        public byte[] GetIntegrityHash(FSCID id, Hashes.HashScheme hashScheme)
        {
            byte[] data = Encoding.UTF8.GetBytes(Serialize());

            switch (hashScheme)
            {
                case Hashes.HashScheme.CRC32:
                    byte[] keyed = new byte[data.Length + FSCID.Length];
                    data.CopyTo(keyed, 0);
                    id.ToByteArray().CopyTo(keyed, data.Length);
                    return Hashes.CRC32.GetHash(keyed);
                case Hashes.HashScheme.MD5:
                    return Hashes.MD5.GetHash(data, id.GetHash128());
                case Hashes.HashScheme.Sha512:
                    return Hashes.Sha512.GetHash(data, id.GetHash128());
                default:
                    return Hashes.Sha256.GetHash(data, id.GetHash128());
            }
        }

        /// <summary>
        /// Returns the roles as an XML fragment with no declaration.
        /// </summary>
        public string Serialize()
        {
            StringBuilder result = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                writer.WriteStartElement("CompactRolesManager");

                foreach (CompactRoleInfo role in _roles.Values)
                {
                    writer.WriteStartElement("Role");
                    writer.WriteAttributeString("name", role.Name);
                    writer.WriteAttributeString("password", role.PasswordHash);
                    writer.WriteAttributeString("canRead", XmlConvert.ToString(role.CanRead));
                    writer.WriteAttributeString("canUpdate", XmlConvert.ToString(role.CanUpdate));
                    writer.WriteAttributeString("canRemove", XmlConvert.ToString(role.CanRemove));

                    foreach (string kiri in role.GetResources())
                    {
                        writer.WriteElementString("Resource", kiri);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            return result.ToString();
        }

        /// <summary>
        /// Replaces the roles with those of the XML fragment, in whatever namespace it stands.
        /// </summary>
        public void Deserialize(string xmlData)
        {
            if (string.IsNullOrEmpty(xmlData))
            {
                throw new ArgumentException("xmlData is null or empty.");
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlData);
            _roles.Clear();

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node.LocalName != "Role")
                {
                    continue;
                }

                CompactRoleInfo role = new CompactRoleInfo(node.Attributes["name"].Value);
                role.PasswordHash = node.Attributes["password"].Value;
                role.CanRead = node.Attributes["canRead"] != null && XmlConvert.ToBoolean(node.Attributes["canRead"].Value);
                role.CanUpdate = node.Attributes["canUpdate"] != null && XmlConvert.ToBoolean(node.Attributes["canUpdate"].Value);
                role.CanRemove = node.Attributes["canRemove"] != null && XmlConvert.ToBoolean(node.Attributes["canRemove"].Value);
                _roles.Add(role.Name, role);

                foreach (XmlNode resource in node.ChildNodes)
                {
                    if (resource.LocalName == "Resource")
                    {
                        role.Add(resource.InnerText, this);
                    }
                }
            }
        }
    }
}
