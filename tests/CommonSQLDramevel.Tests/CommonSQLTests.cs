/*
 * Tests CommonSQL against the shop catalog, seeding rows with raw SQL through TestDb.Query and
 * reading the results back the same way. Reservation codes are an 8-digit yyyyMMdd day followed by
 * a 4-digit number. Each reservation test uses its own future day (30, 41 to 44 or 50 days ahead)
 * because only 顧客マスタ is emptied between tests. The deletion tests expect three things: the
 * reservation is copied into 予約キャンセルテーブル under a fresh number, a row is written to 予約更新履歴テーブル
 * numbered from today's date, and the rows leave 予約テーブル and 予約施術. InitTran needs OpenConnection to
 * have run first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// CommonSQL(店舗データベース)
    /// </summary>
    public class CommonSQLTests
    {
        /// <summary>
        /// Today's yyyyMMdd is the prefix of every number written to 予約更新履歴テーブル.
        /// </summary>
        readonly string m_today = DateTime.Today.ToString("yyyyMMdd");

        public CommonSQLTests()
        {
            // xUnit builds a new instance for each test, so every test starts with no customers;
            // reservation, cancellation and history tables keep their rows.
            TestDb.Query(TestDb.Shop, "DELETE FROM 顧客マスタ");
        }

        /// <summary>
        /// The day goes into 予約日 and the time goes into 予約時間 on the 1900-01-01 base day, always
        /// 10:00 for 60 minutes; the cancellation check later expects that time copied unchanged.
        /// </summary>
        static void AddReservation(string code, string customerCode, DateTime date)
        {
            TestDb.Query(TestDb.Shop, "INSERT INTO 予約テーブル (予約コード, 顧客コード, 予約日, 予約時間, 予約分数) VALUES (@p0, @p1, @p2, @p3, 60)",
                code, customerCode, date.Date, new DateTime(1900, 1, 1, 10, 0, 0));
        }

        [Fact]
        public void GetManagementSQL_ReadsTheShopsManagementRow()
        {
            T_MANAGEMENT tMANAGEMENT = default(T_MANAGEMENT);

            // This reads the 管理テーブル row that the TestDb static constructor inserts: 'T001', 0.08,
            // '2'.
            Assert.True(new CommonSQL().GetManagementSQL(ref tMANAGEMENT));

            Assert.Equal("T001", tMANAGEMENT.MemberNo);
            Assert.Equal(0.08f, tMANAGEMENT.NewTaxRate);
            Assert.Equal("2", tMANAGEMENT.PointKbn);
        }

        [Fact]
        public void GetCustomerSQL_ReadsTheCustomerWithEmptyColumnsAsDefaults()
        {
            // C001 has its kana, first visit and two flags set, with the denial flag NULL; C002 is
            // the reverse, with NULL kana, date and member flags.
            TestDb.Query(TestDb.Shop, "INSERT INTO 顧客マスタ (顧客コード, 顧客名, カナ名, 初来店日, BEST会員FLG, BEST会員拒否FLG, BEST退会FLG)"
                + " VALUES ('C001', '山田 花子', 'ヤマダ ハナコ', @p0, '1', NULL, '1'), ('C002', '佐藤 太郎', NULL, NULL, NULL, '1', NULL)", new DateTime(2024, 4, 1));
            CommonSQL commonSQL = new CommonSQL();
            T_CUSTOMER tCUSTOMER = default(T_CUSTOMER);

            Assert.True(commonSQL.GetCustomerSQL("C001", ref tCUSTOMER));
            Assert.Equal("C001 山田 花子 ヤマダ ハナコ", tCUSTOMER.CustomerCode + " " + tCUSTOMER.CustomerName + " " + tCUSTOMER.CustomerKana);
            Assert.Equal(new DateTime(2024, 4, 1), tCUSTOMER.FirstComeDate);
            // '1' is expected to read as true and NULL as false.
            Assert.Equal(new[] { true, false, true }, new[] { tCUSTOMER.BestFlg, tCUSTOMER.BestDenialFlg, tCUSTOMER.BestWithdrawalFlg });

            // The same struct is passed again by ref, so C002's values must overwrite every field
            // that was filled for C001.
            Assert.True(commonSQL.GetCustomerSQL("C002", ref tCUSTOMER));
            // A NULL text column comes back as an empty string, but a NULL date comes back as
            // null.
            Assert.Equal("", tCUSTOMER.CustomerKana);
            Assert.Null(tCUSTOMER.FirstComeDate);
            Assert.Equal(new[] { false, true, false }, new[] { tCUSTOMER.BestFlg, tCUSTOMER.BestDenialFlg, tCUSTOMER.BestWithdrawalFlg });
        }

        [Fact]
        public void GetCustomerSQL_AnswersFalseForAMissingCustomer()
        {
            T_CUSTOMER tCUSTOMER = default(T_CUSTOMER);

            Assert.False(new CommonSQL().GetCustomerSQL("C999", ref tCUSTOMER));
            // On a miss the struct is left as it was, so CustomerCode keeps its default null.
            Assert.Null(tCUSTOMER.CustomerCode);
        }

        [Fact]
        public void DeleteYoyakuInfoSQL_MovesTheReservationToTheCancellations()
        {
            DateTime date = DateTime.Today.AddDays(30);
            // The reservation is number 0005 and nothing else exists on that day, so its
            // cancellation is expected to be numbered 0006.
            string code = date.ToString("yyyyMMdd") + "0005";
            // Clearing today's history rows lets the new history row be numbered m_today + "0001".
            TestDb.Query(TestDb.Shop, "DELETE FROM 予約更新履歴テーブル WHERE 更新予約コード LIKE @p0 + '%'", m_today);
            AddReservation(code, "C010", date);
            // Two 予約施術 rows for the same code; the deletion below is expected to return 2.
            TestDb.Query(TestDb.Shop, "INSERT INTO 予約施術 (予約コード) VALUES (@p0), (@p0)", code);

            CommonSQL commonSQL = new CommonSQL();
            T_MANAGEMENT tMANAGEMENT = default(T_MANAGEMENT);

            Assert.Equal(2, commonSQL.DeleteYoyakuInfoSQL(code, "C010"));
            Assert.True(commonSQL.GetManagementSQL(ref tMANAGEMENT)); // 接続は閉じてある

            object[] cancel = TestDb.Query(TestDb.Shop, "SELECT 予約コード, 顧客コード, 予約日, 予約時間, 来店時間, キャンセル日 FROM 予約キャンセルテーブル WHERE 顧客コード = 'C010'").Single();
            // 来店時間 stays DBNull because AddReservation never sets it, and キャンセル日 is expected to be
            // today.
            Assert.Equal(new object[] { date.ToString("yyyyMMdd") + "0006", "C010", date, new DateTime(1900, 1, 1, 10, 0, 0), DBNull.Value, DateTime.Today }, cancel);
            object[] history = TestDb.Query(TestDb.Shop, "SELECT 更新予約コード, 顧客コード, 更新区分 FROM 予約更新履歴テーブル WHERE 予約コード = @p0", code).Single();
            Assert.Equal(new object[] { m_today + "0001", "C010", "2" }, history);
            // The UNION covers both tables in one query, so an empty result means the reservation
            // is gone from both.
            Assert.Empty(TestDb.Query(TestDb.Shop, "SELECT 予約コード FROM 予約テーブル WHERE 予約コード = @p0 UNION SELECT 予約コード FROM 予約施術 WHERE 予約コード = @p0", code));
        }

        /// <summary>
        /// The new number is the highest code on that day within the same band (below 9000, or 9000
        /// and above), plus one. Case 41: max(0005, 0012, 0007) = 0012, giving 0013. Case 43: only
        /// 9001 counts, giving 9002. Case 44: 9100 and 9200 are ignored, leaving 0005 and giving
        /// 0006.
        /// </summary>
        [Theory]
        [InlineData(41, "0005", "0012", "0007", "0013")] // 予約テーブルが最大
        [InlineData(42, "0005", "0003", "0007", "0008")] // 予約キャンセルテーブルが最大
        [InlineData(43, "9001", "0012", "0020", "9002")] // 9000 以上は 9000 以上の中で
        [InlineData(44, "0005", "9100", "9200", "0006")] // 9000 未満は 9000 未満の中で
        public void DeleteYoyakuInfoSQL_NumbersTheCancellationAfterTheHighestCodeOfItsRange(int days, string number, string otherReservation, string otherCancellation, string expected)
        {
            // A different day for each case keeps codes from other cases out of that day's
            // maximum.
            DateTime date = DateTime.Today.AddDays(days);
            string day = date.ToString("yyyyMMdd");
            AddReservation(day + number, "C020", date);
            AddReservation(day + otherReservation, "C021", date);
            TestDb.Query(TestDb.Shop, "INSERT INTO 予約キャンセルテーブル (予約コード, 顧客コード) VALUES (@p0, 'C021')", day + otherCancellation);

            new CommonSQL().DeleteYoyakuInfoSQL(day + number, "C020");

            // Filtering on customer C020 and the day prefix picks out only the cancellation made
            // by this case.
            Assert.Equal(day + expected, TestDb.Query(TestDb.Shop, "SELECT 予約コード FROM 予約キャンセルテーブル WHERE 顧客コード = 'C020' AND 予約コード LIKE @p0 + '%'", day).Single()[0]);
        }

        [Fact]
        public void DeleteYoyakuInfoSQL_ContinuesTodaysHighestHistoryNumber()
        {
            DateTime date = DateTime.Today.AddDays(50);
            string code = date.ToString("yyyyMMdd") + "0001";
            // Today's history holds 0041 and 0007, and the next number is expected to be 0042.
            // That shows the highest number is continued, not the row count (2 + 1) and not the
            // last row inserted.
            TestDb.Query(TestDb.Shop, "INSERT INTO 予約更新履歴テーブル (更新予約コード, 予約コード) VALUES (@p0, 'OLD'), (@p1, 'OLD')", m_today + "0041", m_today + "0007");
            AddReservation(code, "C030", date);

            new CommonSQL().DeleteYoyakuInfoSQL(code, "C030");

            Assert.Equal(m_today + "0042", TestDb.Query(TestDb.Shop, "SELECT 更新予約コード FROM 予約更新履歴テーブル WHERE 予約コード = @p0", code).Single()[0]);
        }

        [Fact]
        public void InitTran_StartsAReadCommittedTransactionOnTheOpenConnection()
        {
            CommonSQL commonSQL = new CommonSQL();
            SqlCommand command = null;
            SqlTransaction transaction = null;
            // InitTran works on the connection that OpenConnection opened.
            commonSQL.OpenConnection();

            Assert.True(commonSQL.InitTran(ref command, ref transaction));
            // Besides the level, the transaction must be attached to the returned command, or
            // ExecuteNonQuery would fail.
            Assert.Equal(IsolationLevel.ReadCommitted, transaction.IsolationLevel);
            command.CommandText = "INSERT INTO 予約施術 (予約コード) VALUES ('TRAN0001')";
            command.ExecuteNonQuery();
            transaction.Rollback();
            commonSQL.CloseConnection();

            Assert.Empty(TestDb.Query(TestDb.Shop, "SELECT 予約コード FROM 予約施術 WHERE 予約コード = 'TRAN0001'"));
        }

        [Fact]
        public void InitTran_AnswersFalseWithoutAnOpenConnection()
        {
            SqlCommand command = null;
            SqlTransaction transaction = null;

            // Without OpenConnection the call is expected to return false rather than throw.
            Assert.False(new CommonSQL().InitTran(ref command, ref transaction));
        }
    }
}
