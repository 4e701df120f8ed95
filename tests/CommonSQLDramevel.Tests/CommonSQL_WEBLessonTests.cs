/*
 * Tests the lists of instructors, categories and difficulties that CommonSQL_WEB builds from
 * レッスンテーブル over a range of reservation codes. Each test starts with the table replaced by six
 * rows: five on the day 60 days ahead and one on day 61. Each test asks for m_day + "0000" to
 * m_day + "9999", which covers every 4-digit number on that day. The names, categories and
 * difficulties the tests expect come from the master rows that TestDb seeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// CommonSQL_WEB: 予約コードの範囲にあるレッスンの講師・系統・難度
    /// </summary>
    public class CommonSQL_WEBLessonTests
    {
        /// <summary>
        /// The first day of the range; day 61 holds the row that must fall outside it.
        /// </summary>
        readonly string m_day = DateTime.Today.AddDays(60).ToString("yyyyMMdd");

        public CommonSQL_WEBLessonTests()
        {
            // 範囲外・技術コードが 11 で始まらない・予約種別が 0 でないレッスンは E03 と 1104, 1201(系統 03)
            TestDb.Query(TestDb.Web, "DELETE FROM レッスンテーブル;"
                + " INSERT INTO レッスンテーブル (店舗コード, 予約コード, 技術コード, 技術者コード, 予約種別) VALUES"
                + " ('T001', @p0 + '0001', '1102', 'E02', '0'), ('T001', @p0 + '0002', '1101', 'E01', '0'), ('T001', @p0 + '0003', '1103', 'E01', '0'),"
                + " ('T001', @p0 + '0004', '1201', 'E03', '0'), ('T001', @p0 + '0005', '1104', 'E03', '1'), ('T001', @p1 + '0001', '1104', 'E03', '0')",
                m_day, DateTime.Today.AddDays(61).ToString("yyyyMMdd"));
        }

        [Fact]
        public void GetKousiSQL_ListsTheInstructorsByTheirWebName()
        {
            List<T_STAFF> lstSTAFF = new List<T_STAFF>();

            Assert.True(new CommonSQL_WEB().GetKousiSQL(m_day + "0000", m_day + "9999", lstSTAFF));

            // E01 is shown by its WEB予約呼名 and E02 by its 従業者名 because its call name is NULL; E03
            // appears only on excluded rows. The expected order is by staff number.
            Assert.Equal(new[] { "E01 スズキ先生", "E02 高橋 美咲" }, lstSTAFF.Select(s => s.StaffNo + " " + s.StaffName));
        }

        [Fact]
        public void GetKeitouSQL_ListsTheLessonCategories()
        {
            List<T_KEITOU> lstKEITOU = new List<T_KEITOU>();

            Assert.True(new CommonSQL_WEB().GetKeitouSQL(m_day + "0000", m_day + "9999", lstKEITOU));

            // 1101 and 1103 map to 01 and 1102 maps to 02, so each category appears once; 03
            // belongs only to excluded lessons.
            Assert.Equal(new[] { "01 ヨガ", "02 ピラティス" }, lstKEITOU.Select(k => k.KeitouCode + " " + k.KeitouName));
        }

        [Fact]
        public void GetNanidoSQL_ListsTheDifficultiesWithMissingOnesAsZero()
        {
            List<T_NANIDO> lstNANIDO = new List<T_NANIDO>();

            Assert.True(new CommonSQL_WEB().GetNanidoSQL(m_day + "0000", m_day + "9999", lstNANIDO));

            // 1103 has a NULL 難易度 and is expected as 0, alongside 1 from 1101 and 2 from 1102,
            // each value once in ascending order.
            Assert.Equal(new[] { 0, 1, 2 }, lstNANIDO.Select(n => n.Nanido));
        }
    }
}
