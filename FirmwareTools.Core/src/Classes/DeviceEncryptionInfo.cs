using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using netExtensionLib.Xml;

namespace FirmwareTools.Classes
{
    /// <summary>
    /// The AES key of one device (DeviceId set) or the default key of a device type (no DeviceId).
    /// </summary>
    public class DeciceTypeInfo
    {
        public uint? DeviceId { get; set; }
        public long Timestamp { get; set; }
        public string DeviceType { get; set; }
        public byte[] Key { get; set; }

        public bool HasDeviceId => DeviceId.HasValue;
    }

    /// <summary>
    /// A keystore (.drksi): device keys kept in a file encrypted with a key derived from a
    /// password.
    /// </summary>
    public class DeviceEncryptionInfo
    {
        private const int SaltSize = 16, NonceSize = 12, TagSize = 16, Iterations = 100000;

        public string Title { get; set; }
        public List<DeciceTypeInfo> Devices { get; set; } = new List<DeciceTypeInfo>();

        /// <summary>
        /// The key of this very device; null when the store holds none for it.
        /// </summary>
        public DeciceTypeInfo GetKey(uint address, string type) =>
            Devices.FirstOrDefault(d => d.HasDeviceId && d.DeviceId == address && d.DeviceType == type);

        /// <summary>
        /// Writes the store as salt, nonce, tag and the AES-GCM encrypted XML.
        /// </summary>
        public void SaveFile(string path, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var plain = Encoding.UTF8.GetBytes(this.StringSerializeAs());
            var cipher = new byte[plain.Length];
            var tag = new byte[TagSize];
            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
                aes.Encrypt(nonce, plain, cipher, tag);
            File.WriteAllBytes(path, salt.Concat(nonce).Concat(tag).Concat(cipher).ToArray());
        }

        /// <summary>
        /// Reads a store written by SaveFile; a wrong password throws.
        /// </summary>
        public static DeviceEncryptionInfo FromFile(string path, string password)
        {
            var data = File.ReadAllBytes(path);
            var salt = data.AsSpan(0, SaltSize);
            var nonce = data.AsSpan(SaltSize, NonceSize);
            var tag = data.AsSpan(SaltSize + NonceSize, TagSize);
            var cipher = data.AsSpan(SaltSize + NonceSize + TagSize);
            var plain = new byte[cipher.Length];
            using (var aes = new AesGcm(DeriveKey(password, salt.ToArray()), TagSize))
                aes.Decrypt(nonce, cipher, tag, plain);
            return Encoding.UTF8.GetString(plain).StringDeserializeAs<DeviceEncryptionInfo>();
        }

        private static byte[] DeriveKey(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
    }
}
