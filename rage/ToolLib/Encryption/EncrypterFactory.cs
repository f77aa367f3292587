using System;
using System.Security.Cryptography;
using System.Text;

namespace rage.ToolLib.Encryption
{
    public static class EncrypterFactory
    {
        /// <summary>
        /// An AES-256 counter-mode encrypter keyed by the SHA-256 of the key text; an empty or
        /// null key gives an encrypter that does not encrypt.
        /// </summary>
        public static IEncrypter Create(string key)
        {
            return new AesCtrEncrypter(key);
        }

        private class AesCtrEncrypter : IEncrypter
        {
            private readonly byte[] m_Key;

            public AesCtrEncrypter(string key)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    using (var sha = SHA256.Create())
                    {
                        m_Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                    }
                }
            }

            public bool IsEncrypting
            {
                get { return m_Key != null; }
            }

            /// <summary>
            /// XORs the data with AES(counter) blocks, the counter starting at zero for each call,
            /// so encrypting twice with the same key gives back the plain data.
            /// </summary>
            public byte[] Encrypt(byte[] data, bool inPlace)
            {
                byte[] result = inPlace ? data : (byte[])data.Clone();
                if (!IsEncrypting)
                {
                    return result;
                }
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.None;
                    using (ICryptoTransform block = aes.CreateEncryptor(m_Key, null))
                    {
                        var counter = new byte[16];
                        var keyStream = new byte[16];
                        for (int offset = 0; offset < result.Length; offset += 16)
                        {
                            BitConverter.GetBytes((long)offset / 16).CopyTo(counter, 0);
                            block.TransformBlock(counter, 0, 16, keyStream, 0);
                            for (int i = 0; i < 16 && offset + i < result.Length; i++)
                            {
                                result[offset + i] ^= keyStream[i];
                            }
                        }
                    }
                }
                return result;
            }
        }
    }
}
