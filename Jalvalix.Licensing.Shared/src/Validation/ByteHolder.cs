using System;
using System.Security.Cryptography;

namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// Holds a private signing key encrypted with the application secret. Content is one byte for
    /// the algorithm (1 for the strong CNG key, 0 for the weak RSA key), the AES IV, then the
    /// encrypted key.
    /// </summary>
    public sealed class ByteHolder
    {
        public ByteHolder(byte[] privateKey, byte[] secret, bool cng)
        {
            using (Aes aes = CreateAes(secret))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] encrypted = encryptor.TransformFinalBlock(privateKey, 0, privateKey.Length);
                Content = new byte[1 + aes.IV.Length + encrypted.Length];
                Content[0] = cng ? (byte)1 : (byte)0;
                aes.IV.CopyTo(Content, 1);
                encrypted.CopyTo(Content, 1 + aes.IV.Length);
            }
        }

        /// <summary>
        /// Takes back the Content of an earlier holder, stored as Base64.
        /// </summary>
        public ByteHolder(string content)
        {
            Content = Convert.FromBase64String(content);
        }

        public byte[] Content { get; private set; }

        internal bool Cng
        {
            get { return Content[0] == 1; }
        }

        /// <summary>
        /// The private key, decrypted with the secret it was stored with.
        /// </summary>
        internal byte[] GetKey(byte[] secret)
        {
            using (Aes aes = CreateAes(secret))
            {
                byte[] iv = new byte[aes.IV.Length];
                Array.Copy(Content, 1, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(Content, 1 + iv.Length, Content.Length - 1 - iv.Length);
                }
            }
        }

        private static Aes CreateAes(byte[] secret)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(secret);
            }
            return aes;
        }
    }
}
