using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 文字列のキーによる暗号化と復号を行います(AES-256-CBC、キーはSHA-256で作成、IVは暗号文の先頭)。
    /// </summary>
    public class CryptoP2
    {
        private byte[] m_Key; //暗号キー

        public CryptoP2(string inKey)
        {
            m_Key = SHA256.HashData(Encoding.UTF8.GetBytes(inKey));
        }

        /// <summary>
        /// 文字列を暗号化し、Base64の文字列にします。
        /// </summary>
        public string Encode(string inString)
        {
            return Convert.ToBase64String(Encode(Encoding.UTF8.GetBytes(inString)));
        }

        /// <summary>
        /// Encode(string)の文字列を復号します。
        /// </summary>
        public string Decode(string inString)
        {
            return Encoding.UTF8.GetString(Decode(Convert.FromBase64String(inString)));
        }

        /// <summary>
        /// バイナリを暗号化します。
        /// </summary>
        public byte[] Encode(byte[] inBytes)
        {
            using (Aes tAes = Aes.Create())
            {
                tAes.Key = m_Key;
                tAes.GenerateIV();
                using (MemoryStream tStream = new MemoryStream())
                {
                    tStream.Write(tAes.IV, 0, tAes.IV.Length);
                    tStream.Write(tAes.EncryptCbc(inBytes, tAes.IV));
                    return tStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Encode(byte[])のバイナリを復号します。キーが異なる場合はCryptographicExceptionになります。
        /// </summary>
        public byte[] Decode(byte[] inBytes)
        {
            using (Aes tAes = Aes.Create())
            {
                tAes.Key = m_Key;
                int tIVLength = tAes.BlockSize / 8;
                return tAes.DecryptCbc(inBytes.AsSpan(tIVLength), inBytes.AsSpan(0, tIVLength));
            }
        }
    }
}
