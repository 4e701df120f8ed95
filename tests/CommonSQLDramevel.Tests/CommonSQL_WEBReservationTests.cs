/*
 * Tests CommonSQL_WEB's handling of a customer's reservations in the web catalog: listing them,
 * deleting one, deciding whether another may be booked, and counting them per day. Rows come from
 * TestDb.AddWebReservation, which always books instructor E01 for 60 minutes. No test clears
 * 予約テーブル, so each test uses its own customer codes and number block (01xx to 04xx). The listing
 * and counting tests expect reservations to be left out when they are in the past, already
 * visited, or on technique 1104, which is seeded with レッスンFLG 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// CommonSQL_WEB: 顧客の予約(一覧、削除、予約可否、日ごとの件数)
    /// </summary>
    public class CommonSQL_WEBReservationTests
    {
        /// <summary>
        /// Midnight tomorrow; AddHours and AddDays on it give the booking times.
        /// </summary>
        readonly DateTime m_tomorrow = DateTime.Today.AddDays(1);

        [Fact]
        public void GetYoyakuInfoSQL_ListsTheCustomersComingLessonsInOrder()
        {
            // 0102 is the day after tomorrow at 9:30 and 0101 is tomorrow at 10:00. The later hour
            // still comes first because the date sorts before the time.
            string second = TestDb.AddWebReservation("0102", "C400", m_tomorrow.AddDays(1).AddHours(9.5), "1102");
            string first = TestDb.AddWebReservation("0101", "C400", m_tomorrow.AddHours(10), "1101");
            // Three rows that must not be listed: yesterday's, one with 来店時間 set, and one on
            // technique 1104.
            TestDb.AddWebReservation("0103", "C400", DateTime.Today.AddDays(-1).AddHours(10), "1101");
            TestDb.AddWebReservation("0104", "C400", m_tomorrow.AddHours(11), "1101", DateTime.Now);
            TestDb.AddWebReservation("0105", "C400", m_tomorrow.AddHours(12), "1104");
            List<T_YOYAKU_INFO> lstYOYAKU_INFO = new List<T_YOYAKU_INFO>();

            Assert.True(new CommonSQL_WEB().GetYoyakuInfoSQL("C400", lstYOYAKU_INFO));

            Assert.Equal(new[] { first, second }, lstYOYAKU_INFO.Select(y => y.YoyakuCode));
            T_YOYAKU_INFO tYOYAKU_INFO = lstYOYAKU_INFO[0];
            // The name, instructor and category come from the seed rows for 1101 and E01; the
            // expected 60 is the minutes that AddWebReservation fixes.
            Assert.Equal(m_tomorrow.ToString("yyyy/MM/dd ") + "10:00:00 60 1 ヨガ入門 スズキ先生 ヨガ",
                tYOYAKU_INFO.YoyakuDate + tYOYAKU_INFO.YoyakuTime + " " + tYOYAKU_INFO.YoyakuFunsuu + " " + tYOYAKU_INFO.Nanido + " " + tYOYAKU_INFO.LessonName + " " + tYOYAKU_INFO.Kousi + " " + tYOYAKU_INFO.Keitou);
        }

        [Fact]
        public void DeleteYoyakuInfoSQL_MovesTheReservationToTheWebDeletions()
        {
            // One unflagged row with no date, so the checks at the end can see the deletion set
            // the flag to '1' and fill in the date.
            TestDb.Query(TestDb.Web, "DELETE FROM WEB予約更新確認テーブル; INSERT INTO WEB予約更新確認テーブル (店舗コード, 更新FLG, 更新日) VALUES ('T001', '0', NULL)");
            string code = TestDb.AddWebReservation("0201", "C300", DateTime.Today.AddDays(3).AddHours(10), "1101");

            CommonSQL_WEB commonSQL_WEB = new CommonSQL_WEB();
            T_SYSTEMMANAGE tSYSTEMMANAGE = default(T_SYSTEMMANAGE);

            Assert.Equal(1, commonSQL_WEB.DeleteYoyakuInfoSQL(code, "C300"));
            Assert.True(commonSQL_WEB.GetSystemManageSQL(ref tSYSTEMMANAGE)); // 接続は閉じてある

            object[] deleted = TestDb.Query(TestDb.Web, "SELECT 顧客コード, 予約日, 予約取得日時, 更新日時 FROM WEB予約削除テーブル WHERE 予約コード = @p0", code).Single();
            // 予約取得日時 is expected to be DBNull; 更新日時 is only type-checked because it holds the
            // moment of deletion.
            Assert.Equal(new object[] { "C300", DateTime.Today.AddDays(3), DBNull.Value }, deleted.Take(3));
            Assert.IsType<DateTime>(deleted[3]);
            Assert.Empty(TestDb.Query(TestDb.Web, "SELECT 予約コード FROM 予約テーブル WHERE 予約コード = @p0", code));
            object[] check = TestDb.Query(TestDb.Web, "SELECT 更新FLG, 更新日 FROM WEB予約更新確認テーブル").Single();
            Assert.Equal("1", check[0]);
            Assert.IsType<DateTime>(check[1]);
        }

        /// <summary>
        /// The booking period is 5 to 20 days ahead. Case C505 has two bookings inside the period
        /// with yoyakuKanou 0 and is refused. C504 has one booking before the period, but
        /// yoyakuKanou 1 lets it through while still flagging the out-of-period booking.
        /// </summary>
        [Theory]
        [InlineData("C501", new[] { 10 }, 0, true, false)]     // チケット期間内で回数以内: 予約できる
        [InlineData("C502", new[] { 2 }, 0, false, true)]      // チケット期間前の予約がある
        [InlineData("C503", new[] { 30 }, 0, false, true)]     // チケット期間後の予約がある
        [InlineData("C504", new[] { 2, 10 }, 1, true, true)]   // 期間外の予約があっても予約可能数があれば続ける
        [InlineData("C505", new[] { 10, 12 }, 0, false, false)] // 回数を超える
        public void GetLastRaitenSQL_DecidesWhetherTheCustomerMayBook(string customerCode, int[] days, int yoyakuKanou, bool mayBook, bool outsidePeriod)
        {
            for (int i = 0; i < days.Length; i++)
            {
                // Numbers 0300, 0301 and so on on different days; the customer code for each case
                // keeps its rows apart.
                TestDb.AddWebReservation("030" + i, customerCode, DateTime.Today.AddDays(days[i]).AddHours(10), "1101");
            }
            // Starting from the opposite of the expected answer shows that the method itself set
            // bMIRAITEN. bKIGENGAI starts false, so only its true cases prove it was written.
            bool bMIRAITEN = !mayBook;
            bool bKIGENGAI = false;
            CommonSQL_WEB commonSQL_WEB = new CommonSQL_WEB();
            T_SYSTEMMANAGE tSYSTEMMANAGE = default(T_SYSTEMMANAGE);

            // The period bounds are passed as yyyy/MM/dd strings.
            Assert.True(commonSQL_WEB.GetLastRaitenSQL(customerCode, yoyakuKanou, 1, DateTime.Today.AddDays(5).ToString("yyyy/MM/dd"), DateTime.Today.AddDays(20).ToString("yyyy/MM/dd"), ref bMIRAITEN, ref bKIGENGAI));

            Assert.Equal(mayBook, bMIRAITEN);
            Assert.Equal(outsidePeriod, bKIGENGAI);
            Assert.True(commonSQL_WEB.GetSystemManageSQL(ref tSYSTEMMANAGE)); // どの判定でも接続は閉じてある
        }

        [Fact]
        public void GetAppointomentListCountSQL_CountsPendingLessonsPerDay()
        {
            // Tomorrow gets 0401 and 0402, and the day after gets 0403. The other three rows are
            // yesterday, visited and 1104, so the expected counts are 2 and 1.
            TestDb.AddWebReservation("0401", "C600", m_tomorrow.AddHours(10), "1101");
            TestDb.AddWebReservation("0402", "C600", m_tomorrow.AddHours(15), "1102");
            TestDb.AddWebReservation("0403", "C600", m_tomorrow.AddDays(1).AddHours(10), "1103");
            TestDb.AddWebReservation("0404", "C600", DateTime.Today.AddDays(-1).AddHours(10), "1101");
            TestDb.AddWebReservation("0405", "C600", m_tomorrow.AddHours(11), "1101", DateTime.Now);
            TestDb.AddWebReservation("0406", "C600", m_tomorrow.AddHours(12), "1104");
            List<T_APPOINTOMENT_LIST_COUNT> lstAPPOINTOMENT_LIST_COUNT = new List<T_APPOINTOMENT_LIST_COUNT>();

            Assert.True(new CommonSQL_WEB().GetAppointomentListCountSQL("C600", DateTime.Now, 0, false, lstAPPOINTOMENT_LIST_COUNT));

            Assert.Equal(new[] { m_tomorrow.ToString("yyyyMMdd") + " 2", m_tomorrow.AddDays(1).ToString("yyyyMMdd") + " 1" },
                lstAPPOINTOMENT_LIST_COUNT.OrderBy(a => a.AppointomentDay).Select(a => a.AppointomentDay.Value.ToString("yyyyMMdd") + " " + a.Count));
        }
    }
}
