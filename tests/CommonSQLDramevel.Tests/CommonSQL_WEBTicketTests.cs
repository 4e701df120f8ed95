/*
 * Tests CommonSQL_WEB.GetTicketInfoSQL, which is expected to list a customer's valid tickets, one
 * entry for each sales slip, with counts bought, collected, refunded and remaining. The
 * constructor replaces 技術商品マスタ with three patterns. AddSlip writes the sale, its detail with the
 * expiry date, and one purchase row for each ticket. Collection and refund rows are then added per
 * issue number to move the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// CommonSQL_WEB: 顧客の有効なチケット
    /// </summary>
    public class CommonSQL_WEBTicketTests
    {
        /// <summary>
        /// The date is passed as a yyyy/MM/dd string.
        /// </summary>
        readonly string m_today = DateTime.Today.ToString("yyyy/MM/dd");

        public CommonSQL_WEBTicketTests()
        {
            // Only 1101 has a formal name. 15911 and 1301 leave it NULL, and the second test
            // expects ピラティス for 15911, the plain 技術商品名.
            TestDb.Query(TestDb.Web, "DELETE FROM 技術商品マスタ; INSERT INTO 技術商品マスタ (店舗コード, 技術商品コード, 技術商品名, 技術商品名正式名称)"
                + " VALUES ('T001', '1101', 'ヨガ', 'ヨガ 4回券'), ('T001', '15911', 'ピラティス', NULL), ('T001', '1301', '物販', NULL)");
        }

        // 伝票 slip(8 文字)で pattern のチケットを count 枚売る(発行 No は slip + 01, 02, ...)
        static void AddSlip(string customerCode, string slip, string pattern, DateTime expires, int count)
        {
            // Both statements run in one batch and share @p0, so the sale and its detail always
            // get the same slip code.
            TestDb.Query(TestDb.Web, "INSERT INTO チケット売上テーブル (店舗コード, チケット売上伝票コード, 顧客コード) VALUES ('T001', @p0, @p1);"
                + " INSERT INTO チケット売上明細テーブル (店舗コード, チケット売上伝票コード, チケットコード, チケット名, 有効期限) VALUES ('T001', @p0, 'TK', '回数券', @p2)",
                slip, customerCode, expires);
            for (int i = 1; i <= count; i++)
            {
                // With count 4 and slip K0000701, the issue numbers are K000070101 to K000070104,
                // each for 8000 and starting today.
                TestDb.Query(TestDb.Web, "INSERT INTO チケット購入履歴テーブル (店舗コード, チケット売上伝票コード, チケット発行No, チケットコード, チケットパターンコード, 金額, 開始日)"
                    + " VALUES ('T001', @p0, @p1, 'TK', @p2, 8000, @p3)", slip, slip + i.ToString("00"), pattern, DateTime.Today);
            }
        }

        [Fact]
        public void GetTicketInfoSQL_CountsBoughtCollectedRefundedAndRemainingTickets()
        {
            // Four bought. 01 is collected and counted, 02 is a provisional collection and is not,
            // and 04 is refunded, so remaining = 4 - 1 - 1 = 2.
            AddSlip("C700", "K0000701", "1101", DateTime.Today.AddDays(30), 4);
            // 01 は回収、02 は仮売上の回収(数えない)、04 は返金
            TestDb.Query(TestDb.Web, "INSERT INTO チケット回収履歴テーブル (店舗コード, チケット発行No, 仮売上FLG) VALUES ('T001', 'K000070101', '0'), ('T001', 'K000070102', '1');"
                + " INSERT INTO チケット返金履歴テーブル (店舗コード, チケット発行No) VALUES ('T001', 'K000070104')");
            List<T_TICKET_INFO> lstTICKET_INFO = new List<T_TICKET_INFO>();

            Assert.True(new CommonSQL_WEB().GetTicketInfoSQL("C700", m_today, lstTICKET_INFO));

            T_TICKET_INFO tTICKET_INFO = lstTICKET_INFO.Single();
            Assert.Equal(new[] { "K0000701", "K0000701", "TK", "回数券", "1101", "ヨガ 4回券" },
                new[] { tTICKET_INFO.TicketSaleSlipCode, tTICKET_INFO.TicketIssueNo, tTICKET_INFO.TicketCode, tTICKET_INFO.TicketName, tTICKET_INFO.TicketPatternCode, tTICKET_INFO.TicketPatternName });
            Assert.Equal(new[] { 4m, 1m, 1m, 2m, 8000m }, new[] { tTICKET_INFO.Purchase, tTICKET_INFO.Recovery, tTICKET_INFO.Refund, tTICKET_INFO.Remain, tTICKET_INFO.Amount });
            Assert.Equal(DateTime.Today.AddDays(30), tTICKET_INFO.ExpirationDate);
            Assert.Equal(DateTime.Today, tTICKET_INFO.StartDate);
        }

        [Fact]
        public void GetTicketInfoSQL_LeavesOutExpiredAndNonLessonTickets()
        {
            // Expired yesterday, expiring today, and pattern 1301 valid for 30 days; only the slip
            // that expires today is expected back.
            AddSlip("C710", "K0000711", "1101", DateTime.Today.AddDays(-1), 2);
            AddSlip("C710", "K0000712", "15911", DateTime.Today, 2);
            AddSlip("C710", "K0000713", "1301", DateTime.Today.AddDays(30), 2);
            List<T_TICKET_INFO> lstTICKET_INFO = new List<T_TICKET_INFO>();

            Assert.True(new CommonSQL_WEB().GetTicketInfoSQL("C710", m_today, lstTICKET_INFO));

            T_TICKET_INFO tTICKET_INFO = lstTICKET_INFO.Single();
            Assert.Equal("K0000712 ピラティス 2", tTICKET_INFO.TicketSaleSlipCode + " " + tTICKET_INFO.TicketPatternName + " " + tTICKET_INFO.Remain);
            // A customer with no tickets gives false.
            Assert.False(new CommonSQL_WEB().GetTicketInfoSQL("C799", m_today, lstTICKET_INFO));
        }
    }
}
