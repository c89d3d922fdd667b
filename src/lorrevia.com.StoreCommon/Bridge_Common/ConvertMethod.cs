/*
 * Converts strings and bytes to and from text forms. Hex goes through Convert. Base64Extension is
 * UTF-8 Base64 that uses '-' and '_' and has no '=' padding. The sortable variant maps each Base64
 * digit to a character of the same value whose code rises with the value, and puts '!' in front,
 * so Base64Extension2String can decode either form.
 */
using System;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 文字列とバイナリの変換を行います。
    /// </summary>
    public static class ConvertMethod
    {
        //Base64Extensionの文字(値の順)
        private const string c_Base64ExtensionChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
        //ソート可能なBase64Extensionの文字(値の順＝文字コードの順)
        private const string c_SortChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        //ソート可能なBase64Extensionの先頭文字
        private const char c_SortMark = '!';

        /// <summary>
        /// バイナリを16進文字列にします。
        /// </summary>
        public static string Byte2HexString(byte[] inBytes)
        {
            return Convert.ToHexString(inBytes);
        }

        /// <summary>
        /// 16進文字列をバイナリにします。
        /// </summary>
        public static byte[] HexString2Byte(string inHexString)
        {
            return Convert.FromHexString(inHexString);
        }

        /// <summary>
        /// 文字列をUTF-8のBase64Extension(URLやSQLにそのまま使える、パディングなしのBase64)にします。
        /// </summary>
        public static string String2Base64Extension(string inString)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(inString)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// 文字列を、UTF-8の並び順で並ぶBase64Extensionにします。
        /// </summary>
        public static string String2Base64Extension_UTF8_Sort(string inString)
        {
            StringBuilder tResult = new StringBuilder().Append(c_SortMark);
            foreach (char tChar in String2Base64Extension(inString))
            {
                // Digit value v becomes c_SortChars[v]. For example, "a" encodes to "YQ"; Y (24)
                // maps to 'N' and Q (16) maps to 'F', giving "!NF".
                tResult.Append(c_SortChars[c_Base64ExtensionChars.IndexOf(tChar)]);
            }
            return tResult.ToString();
        }

        /// <summary>
        /// String2Base64ExtensionとString2Base64Extension_UTF8_Sortの文字列を元の文字列に戻します。
        /// </summary>
        public static string Base64Extension2String(string inBase64Extension)
        {
            StringBuilder tBase64 = new StringBuilder();
            // '!' is in neither alphabet, so a leading '!' can only mean the sortable form. An
            // empty string takes the plain branch and decodes to an empty string.
            if (inBase64Extension.Length > 0 && inBase64Extension[0] == c_SortMark)
            {
                foreach (char tChar in inBase64Extension.Substring(1))
                {
                    tBase64.Append(c_Base64ExtensionChars[c_SortChars.IndexOf(tChar)]);
                }
            }
            else
            {
                tBase64.Append(inBase64Extension);
            }
            // Padding is restored from the length: 2 characters get "==" ((4 - 2) % 4 = 2), and 8
            // characters get none ((4 - 0) % 4 = 0).
            tBase64.Replace('-', '+').Replace('_', '/').Append('=', (4 - tBase64.Length % 4) % 4);
            return Encoding.UTF8.GetString(Convert.FromBase64String(tBase64.ToString()));
        }
    }
}
