/*
 * Wraps a DateTime marked as UTC and converts it to and from a 17-digit string with millisecond
 * precision for storage.
 */
using System;
using System.Globalization;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// UTCの日時です。DBにはSaveDateTimeWithMillisecの文字列(yyyyMMddHHmmssfff)で保存します。
    /// </summary>
    public class UTCDateTime
    {
        private const string c_SaveFormat = "yyyyMMddHHmmssfff";
        private DateTime m_DateTime; //日時(UTC)

        public UTCDateTime(DateTime inDateTime)
        {
            // SpecifyKind changes the label without converting: a local time keeps its clock value
            // and is then treated as UTC.
            m_DateTime = DateTime.SpecifyKind(inDateTime, DateTimeKind.Utc);
        }

        /// <summary>
        /// SaveDateTimeWithMillisecの文字列から作成します。
        /// </summary>
        public UTCDateTime(string inSaveDateTimeWithMillisec)
        {
            // AssumeUniversal together with AdjustToUniversal gives Kind Utc with no hour shift.
            m_DateTime = DateTime.ParseExact(inSaveDateTimeWithMillisec, c_SaveFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public DateTime DateTime
        {
            get
            {
                return m_DateTime;
            }
        }

        /// <summary>
        /// ミリ秒までの保存用文字列(yyyyMMddHHmmssfff)を取得します。
        /// </summary>
        public string SaveDateTimeWithMillisec
        {
            get
            {
                return m_DateTime.ToString(c_SaveFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// 現在日時(ミリ秒まで)を取得します。
        /// </summary>
        public static UTCDateTime NowDateTime
        {
            get
            {
                DateTime tNow = DateTime.UtcNow;
                // Sub-millisecond ticks are removed (Ticks % 10000), so the value survives a round
                // trip through SaveDateTimeWithMillisec unchanged.
                return new UTCDateTime(tNow.AddTicks(-(tNow.Ticks % TimeSpan.TicksPerMillisecond)));
            }
        }

        /// <summary>
        /// 最大日時(9999年)を取得します。
        /// </summary>
        public static UTCDateTime MaxDateTime
        {
            get
            {
                // This uses 999 milliseconds instead of DateTime.MaxValue, whose extra ticks the
                // saved string could not hold.
                return new UTCDateTime(new DateTime(9999, 12, 31, 23, 59, 59, 999));
            }
        }

        /// <summary>
        /// 初期日時を取得します。
        /// </summary>
        public static UTCDateTime InitialDateTime
        {
            get
            {
                return new UTCDateTime(DateTime.MinValue);
            }
        }
    }
}
