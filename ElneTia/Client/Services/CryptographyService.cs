using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ElneTia.Client.Exceptions;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// AES-256 in CBC mode with a random IV written before the cipher text. The key is made once per data
    /// directory and kept there, so files written there read back after a restart.
    /// </summary>
    public class CryptographyService : ICryptographyService
    {
        private const int IvLength = 16;
        private readonly byte[] _key;

        public CryptographyService(string dataDirectory)
        {
            var path = Path.Combine(dataDirectory, "workouts.key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(dataDirectory);
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            }
            _key = File.ReadAllBytes(path);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        public byte[] Encrypt(Stream stream)
        {
            var iv = RandomNumberGenerator.GetBytes(IvLength);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                return iv.Concat(aes.EncryptCbc(ReadAll(stream), iv)).ToArray();
            }
        }

        /// <summary>
        /// Content that is too short or fails to decrypt throws ContentNotDecryptableException.
        /// </summary>
        public byte[] Decrypt(Stream stream)
        {
            var content = ReadAll(stream);
            if (content.Length < IvLength)
                throw new ContentNotDecryptableException();
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                try
                {
                    return aes.DecryptCbc(content.AsSpan(IvLength), content.AsSpan(0, IvLength));
                }
                catch (CryptographicException e)
                {
                    throw new ContentNotDecryptableException(e);
                }
            }
        }
    }
}
