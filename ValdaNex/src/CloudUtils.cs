using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ValdaNex
{
    /// <summary>
    /// Random ids, SHA-1 digests, the API secret and the encryption of stored passwords.
    /// </summary>
    public static class CloudUtils
    {
        /// <summary>
        /// The API secret that signs requests; the service knows the same one (setting DRAVEBEX_CLOUD_SECRET).
        /// </summary>
        public static string CreatePw(int variant)
        {
            var secret = Environment.GetEnvironmentVariable("DRAVEBEX_CLOUD_SECRET");
            return string.IsNullOrEmpty(secret) ? "dravebex-local-api-secret" : secret;
        }

        /// <summary>Random lowercase hex digits.</summary>
        public static string GenerateUuid(int length)
        {
            return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes((length + 1) / 2)).Substring(0, length);
        }

        /// <summary>Random decimal digits.</summary>
        public static string GenerateDecimalUuid(int length)
        {
            return new string(Enumerable.Range(0, length).Select(i => (char)('0' + RandomNumberGenerator.GetInt32(10))).ToArray());
        }

        public static string GetHexSha1(string text)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>Digest of the whole stream, read from its start.</summary>
        public static string GetHexSha1(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            return Convert.ToHexStringLower(SHA1.HashData(stream));
        }

        private static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes("ValdaNex stored password"));

        /// <summary>AES of the text; the random IV leads the result.</summary>
        public static byte[] Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = RandomNumberGenerator.GetBytes(16);
                return iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), iv)).ToArray();
            }
        }

        public static string Decrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
