/*
 * Tests the shop-level reads of CommonSQL_WEB: which catalog it connects to, 店舗マスタ settings,
 * システム管理テーブル, regular holidays and whether processing is running. The constructor empties four
 * tables and reseeds them. T001 gets full settings, and X999 gets mostly NULLs and different
 * hours, so a value from X999 would fail the assertions. The first test shows that the web catalog
 * is looked up in T_DB管理 of the Ninsho database when an instance is constructed, not when it is
 * used.
 */
using System;
using System.Data.SqlClient;
using Xunit;

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// CommonSQL_WEB: 接続、店舗マスタ、システム管理、定休日、BEST稼働判定
    /// </summary>
    public class CommonSQL_WEBShopTests
    {
        /// <summary>
        /// yyyyMMdd, the format that 定休日 is stored in.
        /// </summary>
        readonly string m_today = DateTime.Today.ToString("yyyyMMdd");

        public CommonSQL_WEBShopTests()
        {
            // @p0 is 2027-03-31, the 予約可能期間 that the first read expects back.
            TestDb.Query(TestDb.Web, "DELETE FROM 店舗マスタ; DELETE FROM システム管理テーブル; DELETE FROM 定休日登録テーブル; DELETE FROM 処理中テーブル;"
                + " INSERT INTO 店舗マスタ (店舗コード, 予約可能期間, 予約受付開始可能日, 予約受付開始可能時間, 予約キャンセル開始可能日, 予約キャンセル開始可能時間, 予約店舗キャンセル可能FLG, 開店時間, 閉店時間, WEB予約FLG)"
                + " VALUES ('T001', @p0, 2, 10, 1, 18, '1', '0', '24', '1'), ('X999', NULL, NULL, NULL, NULL, NULL, NULL, '9', '20', '0');"
                + " INSERT INTO システム管理テーブル (WEB予約チェック時間, BESTグループ会社ID) VALUES (1, 'G01')", new DateTime(2027, 3, 31));
        }

        [Fact]
        public void Constructor_ConnectsToTheWebCatalogThatTheAuthenticationDatabaseNames()
        {
            T_SHOPMASTER_WEB tSHOPMASTERWEB = default(T_SHOPMASTER_WEB);
            // 認証データベースが店舗データベースを指すと、そこに店舗マスタはない
            TestDb.Query(TestDb.Ninsho, "UPDATE T_DB管理 SET DB名 = 'Dramevel' WHERE 店舗コード = 'T001'");
            CommonSQL_WEB elsewhere;
            try
            {
                // The catalog is read here, while T_DB管理 points at the shop database.
                elsewhere = new CommonSQL_WEB();
            }
            finally
            {
                // Restoring in finally, before any assertion, keeps the shared Ninsho row correct
                // for later tests even if construction throws.
                TestDb.Query(TestDb.Ninsho, "UPDATE T_DB管理 SET DB名 = 'DramevelWeb' WHERE 店舗コード = 'T001'");
            }
            // The instance keeps the catalog it read at construction, so the restore above does
            // not change where it connects.
            Assert.Throws<SqlException>(() => elsewhere.GetShopMasterSQL(ref tSHOPMASTERWEB));

            CommonSQL_WEB commonSQL_WEB = new CommonSQL_WEB();
            // An explicit open and close before the read checks that a later read can still
            // connect.
            commonSQL_WEB.OpenConnection();
            commonSQL_WEB.CloseConnection();
            Assert.True(commonSQL_WEB.GetShopMasterSQL(ref tSHOPMASTERWEB));
        }

        [Fact]
        public void GetShopMasterSQL_ReadsThisShopsSettings()
        {
            T_SHOPMASTER_WEB tSHOPMASTERWEB = default(T_SHOPMASTER_WEB);

            Assert.True(new CommonSQL_WEB().GetShopMasterSQL(ref tSHOPMASTERWEB));

            Assert.Equal(new DateTime(2027, 3, 31), tSHOPMASTERWEB.ReservePossibleRange);
            Assert.Equal(new[] { 2, 10, 1, 18 }, new[] { tSHOPMASTERWEB.ReserveStartPossibleDate, tSHOPMASTERWEB.ReserveStartPossibleTime, tSHOPMASTERWEB.ReserveCancelStartPossibleDate, tSHOPMASTERWEB.ReserveCancelStartPossibleTime });
            Assert.Equal(new[] { "1", "0", "24", "1" }, new[] { tSHOPMASTERWEB.ReserveCancelStartPossibleFlg, tSHOPMASTERWEB.OpenTime, tSHOPMASTERWEB.CloseTime, tSHOPMASTERWEB.WebReserveFlg });
        }

        [Fact]
        public void GetShopMasterSQL_GivesDefaultsForEmptySettings()
        {
            // Five of T001's settings are nulled; the X999 row stays as seeded.
            TestDb.Query(TestDb.Web, "UPDATE 店舗マスタ SET 予約可能期間 = NULL, 予約受付開始可能日 = NULL, 予約店舗キャンセル可能FLG = NULL, 開店時間 = NULL, 閉店時間 = NULL WHERE 店舗コード = 'T001'");
            T_SHOPMASTER_WEB tSHOPMASTERWEB = default(T_SHOPMASTER_WEB);

            Assert.True(new CommonSQL_WEB().GetShopMasterSQL(ref tSHOPMASTERWEB));

            // An empty 予約可能期間 is expected to become yesterday; only the date part is compared.
            Assert.Equal(DateTime.Today.AddDays(-1), tSHOPMASTERWEB.ReservePossibleRange.Date);
            Assert.Equal(0, tSHOPMASTERWEB.ReserveStartPossibleDate);
            // Empty hours are expected as "8" and "23", not as the X999 values "9" and "20".
            Assert.Equal(new[] { "", "8", "23" }, new[] { tSHOPMASTERWEB.ReserveCancelStartPossibleFlg, tSHOPMASTERWEB.OpenTime, tSHOPMASTERWEB.CloseTime });
        }

        [Fact]
        public void GetSystemManageSQL_ReadsTheCheckTimeAndCompany()
        {
            T_SYSTEMMANAGE tSYSTEMMANAGE = default(T_SYSTEMMANAGE);

            Assert.True(new CommonSQL_WEB().GetSystemManageSQL(ref tSYSTEMMANAGE));

            // Both values are the seeded システム管理テーブル row.
            Assert.Equal(1, tSYSTEMMANAGE.WebYoyakuCheckTime);
            Assert.Equal("G01", tSYSTEMMANAGE.CompanyCode);
        }

        [Fact]
        public void GetRegularHolidaySQL_GivesTodayOnlyWhenThisShopRestsToday()
        {
            // T001 rests tomorrow and X999 rests today, so neither is a holiday for this shop
            // today.
            TestDb.Query(TestDb.Web, "INSERT INTO 定休日登録テーブル (店舗コード, 定休日) VALUES ('T001', @p0), ('X999', @p1)", DateTime.Today.AddDays(1).ToString("yyyyMMdd"), m_today);
            string regularHoliday = "";

            Assert.True(new CommonSQL_WEB().GetRegularHolidaySQL(ref regularHoliday));
            Assert.Equal("", regularHoliday);

            TestDb.Query(TestDb.Web, "INSERT INTO 定休日登録テーブル (店舗コード, 定休日) VALUES ('T001', @p0)", m_today);
            // The variable already holds "", so the expected result is only reached if the method
            // fills in today's date.
            new CommonSQL_WEB().GetRegularHolidaySQL(ref regularHoliday);
            Assert.Equal(m_today, regularHoliday);
        }

        [Theory]
        [InlineData(-180, false, false)] // 営業日に 3 時間前から処理中のまま: 止まっている
        [InlineData(-180, true, true)]   // 定休日は止まっていても稼働とみなす
        [InlineData(0, false, true)]     // 今処理を始めた
        public void GetCommunicationStateSQL_TakesAStaleProcessingRowOnAWorkingDayAsStopped(int startedMinutes, bool holiday, bool expected)
        {
            // The 処理中テーブル row started startedMinutes from now. The holiday row is today when
            // holiday is true and tomorrow otherwise, so the non-holiday cases still have a 定休日
            // row.
            TestDb.Query(TestDb.Web, "INSERT INTO 処理中テーブル (ID, 開始日時) VALUES ('T001', @p0); INSERT INTO 定休日登録テーブル (店舗コード, 定休日) VALUES ('T001', @p1)",
                DateTime.Now.AddMinutes(startedMinutes), holiday ? m_today : DateTime.Today.AddDays(1).ToString("yyyyMMdd"));
            // Starting from the opposite value shows that the method set the result.
            bool communicationState = !expected;

            Assert.True(new CommonSQL_WEB().GetCommunicationStateSQL(ref communicationState));

            Assert.Equal(expected, communicationState);
        }
    }
}
