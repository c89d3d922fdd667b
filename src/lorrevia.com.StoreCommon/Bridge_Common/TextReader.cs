/*
 * Reads a text resource embedded in an assembly one line at a time. The constructor opens the
 * resource in the named encoding, each Read advances one line, and Line returns the last line
 * read, which is null before the first Read and after the end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 埋め込みリソースのテキストを1行ずつ読み込みます。
    /// </summary>
    public class TextReader : IDisposable
    {
        private StreamReader m_Reader; //リソースのReader
        private string m_Line; //読み込んだ行

        static TextReader()
        {
            // Registers the code-page encodings, without which Encoding.GetEncoding on .NET Core
            // cannot find "Shift_JIS".
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public TextReader(Assembly inAssembly, string inResourceName, TextEncode inTextEncode)
        {
            Stream tStream = inAssembly.GetManifestResourceStream(inResourceName);
            if (tStream == null)
            {
                throw new UserException("Resource Not Found -- " + inResourceName);
            }
            // The enum member's name is passed as the encoding name.
            m_Reader = new StreamReader(tStream, Encoding.GetEncoding(inTextEncode.ToString()));
        }

        /// <summary>
        /// 次の行を読み込みます。
        /// </summary>
        /// <returns>終わりに達した場合はfalse</returns>
        public bool Read()
        {
            m_Line = m_Reader.ReadLine();
            return m_Line != null;
        }

        /// <summary>
        /// 読み込んだ行を取得します。
        /// </summary>
        public string Line
        {
            get
            {
                return m_Line;
            }
        }

        public void Dispose()
        {
            m_Reader.Dispose();
        }
    }
}
