/*
 * Returns a new random Guid as 36 characters: hyphen-separated hex groups with uppercase letters.
 */
using System;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 一意なIDを作成します。
    /// </summary>
    public static class GUID
    {
        /// <summary>
        /// 新しい一意なIDの文字列を取得します。
        /// </summary>
        public static string GetGUID()
        {
            return Guid.NewGuid().ToString("D").ToUpperInvariant();
        }
    }
}
