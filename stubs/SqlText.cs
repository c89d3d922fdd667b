// SQL Server stand-in (not SQL Server): splits a T-SQL batch into statements and rewrites each
// into the SQLite dialect, outside string literals only.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class SqlText
    {
        /// <summary>Splits a batch at ';' outside string literals; blank statements are dropped.</summary>
        public static List<string> Split(string inBatch)
        {
            List<string> tStatements = new List<string>();
            StringBuilder tCurrent = new StringBuilder();
            foreach (KeyValuePair<string, bool> tPart in Parts(inBatch))
            {
                string[] tPieces = tPart.Value ? new[] { tPart.Key } : tPart.Key.Split(';');
                for (int tIndex = 0; tIndex < tPieces.Length; tIndex++)
                {
                    if (tIndex > 0)
                    {
                        tStatements.Add(tCurrent.ToString());
                        tCurrent.Clear();
                    }
                    tCurrent.Append(tPieces[tIndex]);
                }
            }
            tStatements.Add(tCurrent.ToString());
            return tStatements.FindAll(s => s.Trim().Length > 0);
        }

        /// <summary>Rewrites a statement for SQLite: (max) dropped, 0x.. to X'..', N'..' to '..', lock hints dropped.</summary>
        public static string Rewrite(string inStatement)
        {
            StringBuilder tResult = new StringBuilder();
            foreach (KeyValuePair<string, bool> tPart in Parts(inStatement))
            {
                if (tPart.Value)
                {
                    tResult.Append(tPart.Key[0] == '\'' ? tPart.Key : tPart.Key.Substring(1));
                    continue;
                }
                string tText = Regex.Replace(tPart.Key, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
                tText = Regex.Replace(tText, @"\b0x([0-9A-Fa-f]*)", m => "X'" + m.Groups[1].Value + "'");
                // UPDLOCK and TABLOCKX hints are removed and take no lock, whereas SQL Server
                // honours them.
                tText = Regex.Replace(tText, @"\bwith\s*\(\s*(UPDLOCK|TABLOCKX)\s*\)", "", RegexOptions.IgnoreCase);
                tResult.Append(tText);
            }
            return tResult.ToString();
        }

        /// <summary>The text in parts: (text, true) for a string literal with its quotes (and N prefix), else (text, false).</summary>
        private static List<KeyValuePair<string, bool>> Parts(string inSql)
        {
            List<KeyValuePair<string, bool>> tParts = new List<KeyValuePair<string, bool>>();
            int tStart = 0;
            int tIndex = 0;
            while (tIndex < inSql.Length)
            {
                bool tNPrefix = (inSql[tIndex] == 'N' || inSql[tIndex] == 'n') && tIndex + 1 < inSql.Length && inSql[tIndex + 1] == '\''
                    && (tIndex == 0 || !(char.IsLetterOrDigit(inSql[tIndex - 1]) || inSql[tIndex - 1] == '_'));
                if (inSql[tIndex] != '\'' && !tNPrefix)
                {
                    tIndex++;
                    continue;
                }
                tParts.Add(new KeyValuePair<string, bool>(inSql.Substring(tStart, tIndex - tStart), false));
                int tEnd = tIndex + (tNPrefix ? 2 : 1);
                while (tEnd < inSql.Length && !(inSql[tEnd] == '\'' && (tEnd + 1 >= inSql.Length || inSql[tEnd + 1] != '\'')))
                {
                    tEnd += inSql[tEnd] == '\'' ? 2 : 1;
                }
                tEnd = System.Math.Min(tEnd + 1, inSql.Length);
                tParts.Add(new KeyValuePair<string, bool>(inSql.Substring(tIndex, tEnd - tIndex), true));
                tStart = tIndex = tEnd;
            }
            tParts.Add(new KeyValuePair<string, bool>(inSql.Substring(tStart), false));
            return tParts;
        }
    }
}
