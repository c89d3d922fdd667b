/*
 * Encrypts and decrypts bytes or strings with a password string. Each Encode call derives 64 bytes
 * from a new random salt with PBKDF2. The first half becomes the AES key and the second half the
 * HMAC key, and the output is format byte, salt, IV, ciphertext and a MAC over all of them. Decode
 * tells the two layouts apart by length and checks the MAC before decrypting the new one. It
 * decrypts the old one with the SHA-256 hash of the password taken at construction.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 文字列のキーによる暗号化と復号を行います(AES-256-CBC、キーとHMACキーは暗号文ごとのソルトでPBKDF2から作成、
    /// 暗号文は 形式(1) + ソルト(16) + IV(16) + 暗号 + HMAC-SHA256(32))。
    /// 旧形式(IV + 暗号、キーはSHA-256)の暗号文も復号します。
    /// </summary>
    public class CryptoP2
    {
        private byte[] m_Key; //旧形式の暗号キー
        private string m_Pass; //キーの文字列
        private const byte c_Format = 2; //暗号文の先頭の形式
        private const int c_Iterations = 10000; //PBKDF2の繰り返し回数

        public CryptoP2(string inKey)
        {
            m_Key = SHA256.HashData(Encoding.UTF8.GetBytes(inKey));
            m_Pass = inKey;
        }

        /// <summary>
        /// 文字列を暗号化し、Base64の文字列にします。
        /// </summary>
        public string Encode(string inString)
        {
            // The result is standard Base64 with '+', '/' and '=' padding, not the Base64Extension
            // form.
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
            byte[] tSalt = RandomNumberGenerator.GetBytes(16);
            byte[] tKeys = Rfc2898DeriveBytes.Pbkdf2(m_Pass, tSalt, c_Iterations, HashAlgorithmName.SHA256, 64);
            using (Aes tAes = Aes.Create())
            {
                tAes.Key = tKeys[..32];
                tAes.GenerateIV();
                using (MemoryStream tStream = new MemoryStream())
                {
                    tStream.WriteByte(c_Format);
                    tStream.Write(tSalt);
                    tStream.Write(tAes.IV, 0, tAes.IV.Length);
                    tStream.Write(tAes.EncryptCbc(inBytes, tAes.IV));
                    // At this point tStream.ToArray() holds format, salt, IV and ciphertext, so
                    // the MAC covers every byte before it.
                    tStream.Write(HMACSHA256.HashData(tKeys[32..], tStream.ToArray()));
                    return tStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Encode(byte[])のバイナリを復号します。キーが異なるか改ざんされた場合はCryptographicExceptionになります。
        /// (旧形式の暗号文は検証できず、キーが異なっても例外にならないことがあります。)
        /// </summary>
        public byte[] Decode(byte[] inBytes)
        {
            using (Aes tAes = Aes.Create())
            {
                tAes.Key = m_Key;
                int tIVLength = tAes.BlockSize / 8;
                // New output is 1 + 16 + 16 + 16k + 32 bytes, one past a multiple of 16: a 5-byte
                // input gives 81 bytes, and 81 % 16 = 1. Old output is 16 + 16k bytes, remainder
                // 0. Any other length is treated as old.
                if (inBytes.Length % tIVLength == 1) //新形式(形式の1バイト分、旧形式のIVの長さの倍数より長い)
                {
                    byte[] tKeys = Rfc2898DeriveBytes.Pbkdf2(m_Pass, inBytes[1..17], c_Iterations, HashAlgorithmName.SHA256, 64);
                    int tMacStart = inBytes.Length - 32;
                    if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(tKeys[32..], inBytes[..tMacStart]), inBytes.AsSpan(tMacStart)))
                    {
                        throw new CryptographicException("The key is wrong or the data was altered.");
                    }
                    tAes.Key = tKeys[..32];
                    // The ciphertext starts after format, salt and IV (offset 33) and ends where
                    // the 32-byte MAC begins.
                    return tAes.DecryptCbc(inBytes.AsSpan(17 + tIVLength, tMacStart - 17 - tIVLength), inBytes.AsSpan(17, tIVLength));
                }
                return tAes.DecryptCbc(inBytes.AsSpan(tIVLength), inBytes.AsSpan(0, tIVLength));
            }
        }
    }
}
