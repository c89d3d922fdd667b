/*
 * Stores a calendar and its holiday months and reads them back. It checks that a Japanese name
 * with quotes survives, and that the holiday days come back sorted, or empty when none were given.
 */
using lorrevia.com.Bridge.Common;
using lorrevia.com.Bridge.DB;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class CalendarTests
    {
        [Fact]
        public void Calendar_WithAJapaneseName_AndAHolidayMonth_ComeBackWithTheDaysSorted()
        {
            TBLCalendar tCalendar = new TBLCalendar() { CalendarCD = "JP", CalendarName = "日本の祝日 'テスト'", OwnerID = GUID.GetGUID() };
            // The days are given unsorted as 31, 1, 23 and must read back as 1, 23, 31.
            TBLHoliday tHoliday = new TBLHoliday() { CalendarID = tCalendar.CalendarID, YYYYMM = "202612", Days = new[] { 31, 1, 23 } };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tCalendar.Insert(tConnection);
                tHoliday.Insert(tConnection);
                Assert.Equal("日本の祝日 'テスト'", TBLCalendar.GetTBLCalendar(tCalendar.CalendarID, tConnection).CalendarName);
                TBLHoliday[] tHolidays = TBLHoliday.GetTBLHolidays("Select * From T02T Where T02002 = " + DBTableSQLBase.SetDBString(tCalendar.CalendarID), tConnection);
                Assert.Equal("202612", Assert.Single(tHolidays).YYYYMM);
                Assert.Equal(new[] { 1, 23, 31 }, tHolidays[0].Days);
            }
        }

        [Fact]
        public void HolidayMonth_WithNoDays_ComesBackEmpty()
        {
            TBLHoliday tHoliday = new TBLHoliday() { CalendarID = GUID.GetGUID(), YYYYMM = "202701", Days = new int[0] };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tHoliday.Insert(tConnection);
                // An empty day list must come back as an empty array and not null, because
                // Assert.Empty throws on null.
                Assert.Empty(TBLHoliday.GetTBLHoliday(tHoliday.HolidayID, tConnection).Days);
            }
        }
    }
}
