/*
 * Prints one customer's store, customer, lesson, ticket and reservation data to the console. The
 * customer code comes from the first argument and defaults to "000001". CommonSQL supplies the
 * management and customer records, and a false customer lookup ends the run. Everything after that
 * goes through one CommonSQL_WEB object, whose calls take ref variables or lists that the program
 * then prints. The ticket loop builds a remaining total and a start and end date, which are passed
 * to GetLastRaitenSQL.
 */
using System;
using System.Collections.Generic;
using CommonSQLDramevel;

namespace Example
{
    /// <summary>
    /// CommonSQL と CommonSQL_WEB で顧客の予約情報を表示する例(引数: 顧客コード)
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string customerCode = args.Length > 0 ? args[0] : "000001";
            // Today's date as eight digits. The staff, keitou and nanido queries below receive it
            // with 0000 and 9999 appended, as their lower and upper bounds.
            string today = DateTime.Now.ToString("yyyyMMdd");

            CommonSQL commonSQL = new CommonSQL();
            T_MANAGEMENT tMANAGEMENT = default(T_MANAGEMENT);
            commonSQL.GetManagementSQL(ref tMANAGEMENT);
            Console.WriteLine("店舗: " + tMANAGEMENT.MemberNo + " 消費税率 " + tMANAGEMENT.NewTaxRate + " ポイント区分 " + tMANAGEMENT.PointKbn);

            T_CUSTOMER tCUSTOMER = default(T_CUSTOMER);
            // Only a true result continues. On false the program prints the not-found message and
            // returns before any CommonSQL_WEB object is created.
            if (!commonSQL.GetCustomerSQL(customerCode, ref tCUSTOMER))
            {
                Console.WriteLine("顧客 " + customerCode + " は見つかりません");
                return;
            }
            Console.WriteLine("顧客: " + tCUSTOMER.CustomerCode + " " + tCUSTOMER.CustomerName + "(" + tCUSTOMER.CustomerKana + ") 初来店日 " + tCUSTOMER.FirstComeDate + " BEST会員 " + tCUSTOMER.BestFlg);

            CommonSQL_WEB commonSQL_WEB = new CommonSQL_WEB();
            T_SHOPMASTER_WEB tSHOPMASTERWEB = default(T_SHOPMASTER_WEB);
            commonSQL_WEB.GetShopMasterSQL(ref tSHOPMASTERWEB);
            Console.WriteLine("店舗設定: 営業 " + tSHOPMASTERWEB.OpenTime + "時-" + tSHOPMASTERWEB.CloseTime + "時 予約可能範囲 " + tSHOPMASTERWEB.ReservePossibleRange.ToString("yyyy/MM/dd") + " WEB予約 " + tSHOPMASTERWEB.WebReserveFlg);

            List<T_STAFF> lstSTAFF = new List<T_STAFF>();
            // Each list starts empty and is printed after its call, so an empty list prints no
            // line for that section.
            commonSQL_WEB.GetKousiSQL(today + "0000", today + "9999", lstSTAFF);
            foreach (T_STAFF tSTAFF in lstSTAFF)
            {
                Console.WriteLine("本日の講師: " + tSTAFF.StaffNo + " " + tSTAFF.StaffName);
            }
            List<T_KEITOU> lstKEITOU = new List<T_KEITOU>();
            commonSQL_WEB.GetKeitouSQL(today + "0000", today + "9999", lstKEITOU);
            foreach (T_KEITOU tKEITOU in lstKEITOU)
            {
                Console.WriteLine("本日の系統: " + tKEITOU.KeitouCode + " " + tKEITOU.KeitouName);
            }
            List<T_NANIDO> lstNANIDO = new List<T_NANIDO>();
            commonSQL_WEB.GetNanidoSQL(today + "0000", today + "9999", lstNANIDO);
            foreach (T_NANIDO tNANIDO in lstNANIDO)
            {
                Console.WriteLine("本日の難度: " + tNANIDO.Nanido);
            }

            List<T_YOYAKU_INFO> lstYOYAKU_INFO = new List<T_YOYAKU_INFO>();
            commonSQL_WEB.GetYoyakuInfoSQL(customerCode, lstYOYAKU_INFO);
            foreach (T_YOYAKU_INFO tYOYAKU_INFO in lstYOYAKU_INFO)
            {
                Console.WriteLine("予約: " + tYOYAKU_INFO.YoyakuCode + " " + tYOYAKU_INFO.YoyakuDate + tYOYAKU_INFO.YoyakuTime + " " + tYOYAKU_INFO.YoyakuFunsuu + "分 " + tYOYAKU_INFO.LessonName + " 難度 " + tYOYAKU_INFO.Nanido + " 講師 " + tYOYAKU_INFO.Kousi + " 系統 " + tYOYAKU_INFO.Keitou);
            }

            List<T_TICKET_INFO> lstTICKET_INFO = new List<T_TICKET_INFO>();
            // This call receives today's date as yyyy/MM/dd, unlike the yyyyMMdd form used for the
            // day-range queries above.
            commonSQL_WEB.GetTicketInfoSQL(customerCode, DateTime.Now.ToString("yyyy/MM/dd"), lstTICKET_INFO);
            int remain = 0;
            string ticketStart = "";
            string ticketEnd = "";
            foreach (T_TICKET_INFO tTICKET_INFO in lstTICKET_INFO)
            {
                Console.WriteLine("チケット: " + tTICKET_INFO.TicketIssueNo + " " + tTICKET_INFO.TicketName + "(" + tTICKET_INFO.TicketPatternName + ") 購入 " + tTICKET_INFO.Purchase + " 回収 " + tTICKET_INFO.Recovery + " 返金 " + tTICKET_INFO.Refund + " 残 " + tTICKET_INFO.Remain + " 期限 " + tTICKET_INFO.ExpirationDate.Value.ToString("yyyy/MM/dd"));
                // Remain values are added across all tickets, so tickets with 3 and 5 left give a
                // remain of 8.
                remain += (int)tTICKET_INFO.Remain;
                // ticketStart is set only while it is still empty, so it keeps the first ticket's
                // start date. ticketEnd is overwritten on each pass and ends as the last ticket's
                // expiry. With no tickets, both stay empty and remain stays 0 when they are passed
                // to GetLastRaitenSQL.
                ticketStart = ticketStart != "" ? ticketStart : tTICKET_INFO.StartDate.Value.ToString("yyyy/MM/dd");
                ticketEnd = tTICKET_INFO.ExpirationDate.Value.ToString("yyyy/MM/dd");
            }

            List<T_APPOINTOMENT_LIST_COUNT> lstAPPOINTOMENT_LIST_COUNT = new List<T_APPOINTOMENT_LIST_COUNT>();
            commonSQL_WEB.GetAppointomentListCountSQL(customerCode, DateTime.Now, 0, false, lstAPPOINTOMENT_LIST_COUNT);
            foreach (T_APPOINTOMENT_LIST_COUNT tAPPOINTOMENT_LIST_COUNT in lstAPPOINTOMENT_LIST_COUNT)
            {
                Console.WriteLine("予約数: " + tAPPOINTOMENT_LIST_COUNT.AppointomentDay.Value.ToString("yyyy/MM/dd") + " " + tAPPOINTOMENT_LIST_COUNT.Count + "件");
            }

            bool bMIRAITEN = false;
            bool bKIGENGAI = false;
            // Both flags start false and are passed by ref. The message below prints 予約できます only
            // when bMIRAITEN is true, and adds the out-of-period note only when bKIGENGAI is true.
            commonSQL_WEB.GetLastRaitenSQL(customerCode, 0, remain, ticketStart, ticketEnd, ref bMIRAITEN, ref bKIGENGAI);
            commonSQL_WEB.CloseConnection();
            Console.WriteLine("予約可否: " + (bMIRAITEN ? "予約できます" : "予約できません") + (bKIGENGAI ? "(チケット期間外の予約あり)" : ""));

            T_SYSTEMMANAGE tSYSTEMMANAGE = default(T_SYSTEMMANAGE);
            commonSQL_WEB.GetSystemManageSQL(ref tSYSTEMMANAGE);
            Console.WriteLine("システム: WEB予約チェック時間 " + tSYSTEMMANAGE.WebYoyakuCheckTime + " BESTグループ会社ID " + tSYSTEMMANAGE.CompanyCode);

            string regularHoliday = "";
            // regularHoliday starts empty and is passed by ref; if it is still empty afterwards,
            // なし is printed.
            commonSQL_WEB.GetRegularHolidaySQL(ref regularHoliday);
            Console.WriteLine("本日の定休日: " + (regularHoliday != "" ? regularHoliday : "なし"));

            bool communicationState = false;
            // communicationState starts false, so unless the call sets it, the line reports 停止.
            commonSQL_WEB.GetCommunicationStateSQL(ref communicationState);
            Console.WriteLine("BEST稼働: " + (communicationState ? "稼働中" : "停止"));
        }
    }
}
