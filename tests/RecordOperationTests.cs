/*
 * Tests TBLCalendar record operations through two connections. The operations covered are paging,
 * lock reads, detecting a change made by the other connection, refusing stale updates and deletes,
 * refreshing, and rebuilding a record from EncodedObject. A second test checks that a failed
 * insert leaves CreateTime as it was.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using lorrevia.com.Bridge.Common;
using lorrevia.com.Bridge.DB;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class RecordOperationTests
    {
        private readonly string m_OwnerID = GUID.GetGUID();

        [Fact]
        public void Record_GetLockPageRefreshStaleUpdateDeleteAndEncodedObject()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            using (StoreDBConnect tOtherWriter = new StoreDBConnect(StoreFixture.AppName))
            {
                foreach (string tCD in new[] { "C3", "C1", "C4", "C2" })
                {
                    new TBLCalendar() { CalendarCD = tCD, CalendarName = "name", OwnerID = m_OwnerID }.Insert(tConnection);
                }
                // The codes are inserted as C3, C1, C4, C2. The asserted page C2, C3 is the second
                // and third codes in sorted order, so the page follows the query's Order by and
                // not the insert order.
                TBLCalendar[] tPage = TBLCalendar.GetTBLCalendarsPage(
                    "Select * From T01T Where T01100 = " + DBTableSQLBase.SetDBString(m_OwnerID) + " Order by T01001", 2, 1, tConnection);
                Assert.Equal(new[] { "C2", "C3" }, tPage.Select(c => c.CalendarCD));

                TBLCalendar tCalendar = TBLCalendar.GetTBLCalendar(tPage[0].CalendarID, tConnection);
                Assert.Equal("C2", tCalendar.CalendarCD);
                // No transaction is open on tConnection here. In StoreDBTests the lock read
                // succeeds once BeginTransaction has been called.
                Assert.Throws<UserException>(() => TBLCalendar.GetTBLCalendarWithLock(tCalendar.CalendarID, tConnection));

                TBLCalendar tOther = TBLCalendar.GetTBLCalendar(tCalendar.CalendarID, tOtherWriter);
                tOther.CalendarName = "changed";
                tOther.Update(tOtherWriter);

                // False reports the change made through tOtherWriter. UpdateCount stays 0
                // afterwards, so RefreshWithCheck does not reload the object.
                Assert.False(tCalendar.RefreshWithCheck(tConnection));
                tCalendar.CalendarName = "stale";
                // The stale update and delete are both refused, and neither advances UpdateCount.
                Assert.Throws<UserException>(() => tCalendar.Update(tConnection));
                Assert.Equal(0, tCalendar.UpdateCount);
                Assert.Throws<UserException>(() => tCalendar.Delete(tConnection));
                Assert.Equal(0, tCalendar.UpdateCount);

                // Refresh reloads the row, picking up "changed" and the other writer's UpdateCount
                // of 1. Only then does the check pass.
                tCalendar.Refresh(tConnection);
                Assert.Equal("changed", tCalendar.CalendarName);
                Assert.Equal(1, tCalendar.UpdateCount);
                Assert.True(tCalendar.RefreshWithCheck(tConnection));

                // The copy rebuilt from EncodedObject matches the original's fields, including
                // UpdateTime to the millisecond. It carries the current UpdateCount, so its Delete
                // is accepted.
                TBLCalendar tCopy = new TBLCalendar(tCalendar.EncodedObject);
                Assert.Equal(tCalendar.EncodedObject, tCopy.EncodedObject);
                Assert.Equal("changed", tCopy.CalendarName);
                Assert.Equal(tCalendar.UpdateTime.SaveDateTimeWithMillisec, tCopy.UpdateTime.SaveDateTimeWithMillisec);

                tCopy.Delete(tConnection);
                Assert.Null(TBLCalendar.GetTBLCalendar(tCalendar.CalendarID, tConnection));
            }
        }

        [Fact]
        public void AFailedInsert_RestoresTheRecordsTimes()
        {
            TBLCalendar tCalendar = new TBLCalendar() { CalendarCD = "dup", OwnerID = m_OwnerID };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tCalendar.Insert(tConnection);
                string tCreateTime = tCalendar.CreateTime.SaveDateTimeWithMillisec;
                // The pause makes a new timestamp differ by at least a millisecond. Equal
                // CreateTime after the SqlException therefore shows the old value was restored.
                Thread.Sleep(5);
                Assert.Throws<SqlException>(() => tCalendar.Insert(tConnection));
                Assert.Equal(tCreateTime, tCalendar.CreateTime.SaveDateTimeWithMillisec);
            }
        }
    }
}
