/*
 * Passes both constructors through to DBTableSQLBase and adds nothing of its own.
 */
namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// SQL Serverのテーブルクラスの基底クラスです。
    /// </summary>
    public abstract class DBTableSQL : DBTableSQLBase
    {
        protected DBTableSQL()
        {
        }

        protected DBTableSQL(DBReaderBase inReader)
            : base(inReader)
        {
        }
    }
}
