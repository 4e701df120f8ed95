/*
 * Reads reservation, lesson, staff, ticket and status data for one store from a per-store SQL
 * Server database, and moves deleted reservations into an archive table. The constructor gets the
 * store code from CommonSQL.GetManagementSQL. It then looks up that store's server and database
 * names in T_DB管理 and T_サーバ管理, through a connection string from
 * GetDramevelSQLConnectionStringWEB_Ninsho, and builds the store connection string from them. Each
 * query method assigns that string to the one shared SqlConnection, opens it, runs parameterized
 * SQL scoped by the stored code, and closes it when done. GetCommunicationStateSQL first calls
 * three of the other readers and then runs its own query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace CommonSQLDramevel
{
    /// <summary>
    /// Holds one SqlConnection that all methods share, so calls on one instance must not overlap.
    /// Each method sets ConnectionString and calls Open, and ADO.NET throws
    /// InvalidOperationException for both while the connection is already open.
    /// </summary>
    public class CommonSQL_WEB
    {
        /// <summary>
        /// Connection helper used in the constructor to get the connection string for the database
        /// holding T_DB管理 and T_サーバ管理.
        /// </summary>
        private CommonDB.CommonDBConnection m_commonDB_WEB_Ninsho;
        private string m_ConnectStringSQL_WEB_Ninsho;
        /// <summary>
        /// Opened and closed once in the constructor, for the server and database lookup.
        /// </summary>
        private SqlConnection m_sqlConnection_WEB_Ninsho;
        /// <summary>
        /// Builds the store database connection string from the looked-up server and database
        /// names.
        /// </summary>
        private CommonDB.CommonDBConnection m_commonDB_WEB;
        /// <summary>
        /// Store database connection string, fixed at construction. OpenConnection and every query
        /// method assign it to m_sqlConnection_WEB right before opening.
        /// </summary>
        private string m_ConnectStringSQL_WEB;
        /// <summary>
        /// Shared store connection: created in the constructor, then opened and closed by each
        /// method in turn.
        /// </summary>
        private SqlConnection m_sqlConnection_WEB;
        private string m_TenpoCode;

        /// <summary>
        /// 接続文字列を取得するため、管理テーブルから店舗コードを取得
        /// </summary>
        public CommonSQL_WEB()
        {
            // Both names stay empty when no T_DB管理 row matches the store code, and the empty names
            // are then passed on to GetDramevelSQLConnectionStringWEB.
            string ServerName = "";
            string DBName = "";
            CommonSQL commonSQL = new CommonSQL();
            // default() gives the struct a definite value for the ref call. A MemberNo left null
            // here is later bound as an empty string.
            T_MANAGEMENT tMANAGEMENT = default(T_MANAGEMENT);
            commonSQL.GetManagementSQL(ref tMANAGEMENT);
            m_TenpoCode = tMANAGEMENT.MemberNo;

            m_commonDB_WEB_Ninsho = new CommonDB.CommonDBConnection();
            m_ConnectStringSQL_WEB_Ninsho = m_commonDB_WEB_Ninsho.GetDramevelSQLConnectionStringWEB_Ninsho();
            m_sqlConnection_WEB_Ninsho = new SqlConnection();
            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB_Ninsho.ConnectionString = m_ConnectStringSQL_WEB_Ninsho;
            // The lookup connection is open only long enough to read at most one row, and it is
            // closed before the store connection string is built.
            m_sqlConnection_WEB_Ninsho.Open();
            string SQLSelect = "SELECT";

            SQLSelect += " T_サーバ管理.サーバ名";
            SQLSelect += ",T_DB管理.DB名";
            SQLSelect += " FROM T_DB管理, T_サーバ管理";
            // Joins the store's T_DB管理 row to T_サーバ管理 on サーバID to get the server and database name
            // that hold this store's data.
            SQLSelect += " WHERE T_DB管理.店舗コード = @TenpoCode";
            SQLSelect += " AND T_DB管理.サーバID = T_サーバ管理.サーバID";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB_Ninsho;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            // Only the first row is read, so any further matches are ignored. DBNull columns
            // become empty strings.
            if (sqlDataReader.Read())
            {
                ServerName = (sqlDataReader["サーバ名"] is DBNull) ? "" : (string)sqlDataReader["サーバ名"];
                DBName = (sqlDataReader["DB名"] is DBNull) ? "" : (string)sqlDataReader["DB名"];
            }
            m_sqlConnection_WEB_Ninsho.Close();

            // The store connection is created here but not opened. OpenConnection or each query
            // method applies the string and opens it.
            m_commonDB_WEB = new CommonDB.CommonDBConnection();
            m_ConnectStringSQL_WEB = m_commonDB_WEB.GetDramevelSQLConnectionStringWEB(ServerName, DBName);
            m_sqlConnection_WEB = new SqlConnection();
        }

        /// <summary>
        /// コネクションオープン
        /// </summary>
        public void OpenConnection()
        {
            // A caller that opens the connection here must call CloseConnection before any query
            // method, because each of those reassigns ConnectionString and opens the connection
            // itself.
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();
        }

        /// <summary>
        /// コネクションクローズ
        /// </summary>
        public void CloseConnection()
        {
            m_sqlConnection_WEB.Close();
        }

        /// <summary>
        /// 店舗マスタの情報を取得する
        /// </summary>
        /// <param name="tSHOPMASTERWEB"></param>
        /// <returns></returns>
        public bool GetShopMasterSQL(ref T_SHOPMASTER_WEB tSHOPMASTERWEB)
        {
            // Returns true only when a 店舗マスタ row exists for the store code. With no row, the
            // caller's struct is left untouched and false is returned.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            String SQLSelect = "SELECT";
            SQLSelect += " 店舗マスタ.予約可能期間";
            SQLSelect += ",店舗マスタ.予約受付開始可能日";
            SQLSelect += ",店舗マスタ.予約受付開始可能時間";
            SQLSelect += ",店舗マスタ.予約キャンセル開始可能日";
            SQLSelect += ",店舗マスタ.予約キャンセル開始可能時間";
            SQLSelect += ",店舗マスタ.予約店舗キャンセル可能FLG";
            SQLSelect += ",店舗マスタ.開店時間";
            SQLSelect += ",店舗マスタ.閉店時間";
            SQLSelect += ",店舗マスタ.WEB予約FLG";
            SQLSelect += " FROM 店舗マスタ";
            SQLSelect += " WHERE";
            SQLSelect += " 店舗コード = @TenpoCode";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

            // Only the first matching row is mapped. Each null column gets its own fallback value.
            if (sqlDataReader.Read())
            {
                // A null 予約可能期間 becomes the current local time minus one day, including the time
                // of day.
                tSHOPMASTERWEB.ReservePossibleRange = (sqlDataReader["予約可能期間"] is DBNull) ? System.DateTime.Now.AddDays(-1) : (DateTime)sqlDataReader["予約可能期間"];
                // Null day and time offsets fall back to 0, and null flags to empty strings.
                tSHOPMASTERWEB.ReserveStartPossibleDate = (sqlDataReader["予約受付開始可能日"] is DBNull) ? 0 : (int)sqlDataReader["予約受付開始可能日"];
                tSHOPMASTERWEB.ReserveStartPossibleTime = (sqlDataReader["予約受付開始可能時間"] is DBNull) ? 0 : (int)sqlDataReader["予約受付開始可能時間"];
                tSHOPMASTERWEB.ReserveCancelStartPossibleDate = (sqlDataReader["予約キャンセル開始可能日"] is DBNull) ? 0 : (int)sqlDataReader["予約キャンセル開始可能日"];
                tSHOPMASTERWEB.ReserveCancelStartPossibleTime = (sqlDataReader["予約キャンセル開始可能時間"] is DBNull) ? 0 : (int)sqlDataReader["予約キャンセル開始可能時間"];
                tSHOPMASTERWEB.ReserveCancelStartPossibleFlg = (sqlDataReader["予約店舗キャンセル可能FLG"] is DBNull) ? "" : (string)sqlDataReader["予約店舗キャンセル可能FLG"];
                // 開店時間 and 閉店時間 are strings. Nulls fall back to "8" and "23", which
                // GetCommunicationStateSQL passes to int.Parse and compares with the current hour.
                tSHOPMASTERWEB.OpenTime = (sqlDataReader["開店時間"] is DBNull) ? "8" : (string)sqlDataReader["開店時間"];
                tSHOPMASTERWEB.CloseTime = (sqlDataReader["閉店時間"] is DBNull) ? "23" : (string)sqlDataReader["閉店時間"];
                tSHOPMASTERWEB.WebReserveFlg = (sqlDataReader["WEB予約FLG"] is DBNull) ? "" : (string)sqlDataReader["WEB予約FLG"];
                bRtn = true;
            }

            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// 技術者マスタの情報を取得する
        /// </summary>
        /// <param name="YoyakuCodeStart"></param>
        /// <param name="YoyakuCodeEnd"></param>
        /// <param name="lstSTAFF"></param>
        /// <returns></returns>
        public bool GetKousiSQL(string YoyakuCodeStart, string YoyakuCodeEnd, List<T_STAFF> lstSTAFF)
        {
            // Appends to the caller's list without clearing it. Returns true whenever the query
            // runs, even if no rows are added.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            // DISTINCT with ORDER BY yields each 技術者コード once, ascending, however many lessons in
            // the range that person teaches.
            string SQLSelect = "SELECT DISTINCT";
            SQLSelect += " レッスン.技術者コード";
            // 技術者名 is 従業者.WEB予約呼名 when that is not null, otherwise 従業者.従業者名.
            SQLSelect += ",ISNULL(従業者.WEB予約呼名, 従業者.従業者名) 技術者名";
            SQLSelect += " FROM";
            SQLSelect += " レッスンテーブル AS レッスン";
            SQLSelect += " JOIN 従業者マスタ AS 従業者";
            SQLSelect += " ON レッスン.店舗コード = 従業者.店舗コード";
            // Staff rows are matched on store code and 社員番号 together, so a lesson whose 技術者コード has
            // no 従業者マスタ row drops out of the result.
            SQLSelect += " AND レッスン.技術者コード = 従業者.社員番号";
            SQLSelect += " WHERE レッスン.店舗コード = @TenpoCode";
            // BETWEEN includes both bounds. The two strings the caller passes are compared
            // directly with レッスン.予約コード.
            SQLSelect += " AND レッスン.予約コード BETWEEN @YoyakuCodeStart AND @YoyakuCodeEnd";
            // Keeps only lessons whose 技術コード starts with "11" and whose 予約種別 is '0'. GetKeitouSQL
            // and GetNanidoSQL use the same two filters, so the three lists describe the same set
            // of lessons.
            SQLSelect += " AND レッスン.技術コード LIKE '11%'";
            SQLSelect += " AND レッスン.予約種別 = '0'";
            SQLSelect += " ORDER BY レッスン.技術者コード";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeStart", YoyakuCodeStart ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeEnd", YoyakuCodeEnd ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while(sqlDataReader.Read())
            {
                T_STAFF t_STAFF;
                // Null staff codes or names become empty strings rather than being skipped.
                t_STAFF.StaffNo = (sqlDataReader["技術者コード"] is DBNull) ? "" : (string)sqlDataReader["技術者コード"];
                t_STAFF.StaffName = (sqlDataReader["技術者名"] is DBNull) ? "" : (string)sqlDataReader["技術者名"];
                lstSTAFF.Add(t_STAFF);
            }
            bRtn = true;

            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// WEB予約区分マスタの情報を取得する
        /// </summary>
        /// <param name="YoyakuCodeStart"></param>
        /// <param name="YoyakuCodeEnd"></param>
        /// <param name="lstKEITOU"></param>
        /// <returns></returns>
        public bool GetKeitouSQL(string YoyakuCodeStart, string YoyakuCodeEnd, List<T_KEITOU> lstKEITOU)
        {
            // Like GetKousiSQL, this appends to the caller's list and returns true once the query
            // has run, even with no rows.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            // A lesson yields a category only when its 技術コード is in both 予約技術商品マスタ and
            // 予約技術商品WEB予約区分マスタ for the same store. The inner joins drop any lesson missing from
            // either.
            string SQLSelect = "SELECT DISTINCT";
            SQLSelect += " 予約区分.コード";
            SQLSelect += ",予約区分.コード名";
            SQLSelect += " FROM";
            SQLSelect += " レッスンテーブル AS レッスン";
            SQLSelect += " JOIN 予約技術商品マスタ AS 予約技術";
            SQLSelect += " ON レッスン.店舗コード = 予約技術.店舗コード";
            SQLSelect += " AND レッスン.技術コード = 予約技術.技術商品コード";
            SQLSelect += " JOIN 予約技術商品WEB予約区分マスタ AS 技術区分";
            SQLSelect += " ON レッスン.店舗コード = 技術区分.店舗コード";
            SQLSelect += " AND レッスン.技術コード = 技術区分.技術商品コード";
            SQLSelect += " JOIN WEB予約区分マスタ AS 予約区分";
            // WEB予約区分マスタ is joined on コード alone, with no store condition.
            SQLSelect += " ON 技術区分.WEB予約区分コード = 予約区分.コード";
            SQLSelect += " WHERE レッスン.店舗コード = @TenpoCode";
            SQLSelect += " AND レッスン.予約コード BETWEEN @YoyakuCodeStart AND @YoyakuCodeEnd";
            SQLSelect += " AND レッスン.技術コード LIKE '11%'";
            SQLSelect += " AND レッスン.予約種別 = '0'";
            // DISTINCT plus ORDER BY gives each category code once, ascending by コード.
            SQLSelect += " ORDER BY 予約区分.コード";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeStart", YoyakuCodeStart ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeEnd", YoyakuCodeEnd ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                T_KEITOU t_KEITOU;
                t_KEITOU.KeitouCode = (sqlDataReader["コード"] is DBNull) ? "" : (string)sqlDataReader["コード"];
                t_KEITOU.KeitouName = (sqlDataReader["コード名"] is DBNull) ? "" : (string)sqlDataReader["コード名"];
                lstKEITOU.Add(t_KEITOU);
            }
            bRtn = true;

            m_sqlConnection_WEB.Close();

            return bRtn;
        }
        /// <summary>
        /// 難易度の一覧を取得
        /// </summary>
        /// <param name="YoyakuCodeStart"></param>
        /// <param name="YoyakuCodeEnd"></param>
        /// <param name="lstNANIDO"></param>
        /// <returns></returns>
        public bool GetNanidoSQL(string YoyakuCodeStart, string YoyakuCodeEnd, List<T_NANIDO> lstNANIDO)
        {
            // Appends to the caller's list and returns true whenever the query runs.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            // The inner query collects the distinct store and technique codes of qualifying
            // lessons in the reservation-code range. The outer query joins them back to 予約技術商品マスタ
            // and returns each distinct 難易度, ascending.
            string SQLSelect = "SELECT DISTINCT";
            // ISNULL maps a null 難易度 to 0, so 0 can appear in the list and the reader below never
            // sees DBNull in this column.
            SQLSelect += " ISNULL(難易度, 0) AS 難易度";
            SQLSelect += " FROM";
            SQLSelect += " (";
            SQLSelect += " SELECT DISTINCT";
            SQLSelect += " レッスン.店舗コード,";
            SQLSelect += " レッスン.技術コード,";
            SQLSelect += " 予約技術.技術商品名";
            SQLSelect += " FROM";
            SQLSelect += " レッスンテーブル as レッスン";
            SQLSelect += " join 予約技術商品マスタ as 予約技術";
            SQLSelect += " on レッスン.店舗コード = 予約技術.店舗コード and";
            SQLSelect += " レッスン.技術コード = 予約技術.技術商品コード";
            SQLSelect += " where ";
            SQLSelect += " レッスン.店舗コード = @TenpoCode and";
            SQLSelect += " レッスン.予約コード BETWEEN @YoyakuCodeStart AND @YoyakuCodeEnd";
            SQLSelect += " AND レッスン.技術コード LIKE '11%'";
            SQLSelect += " AND レッスン.予約種別 = '0'";
            SQLSelect += " ) レッスン";
            SQLSelect += " join 予約技術商品マスタ マスタ";
            SQLSelect += " on レッスン.店舗コード = マスタ.店舗コード and";
            SQLSelect += " レッスン.技術コード = マスタ.技術商品コード";
            SQLSelect += " where";
            SQLSelect += " マスタ.店舗コード = @TenpoCode and";
            // The outer filter repeats the store code and "11" prefix on the master side. Both
            // must hold for a level to be listed.
            SQLSelect += " マスタ.技術商品コード like '11%'";
            SQLSelect += " order by";
            SQLSelect += " 難易度 asc";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeStart", YoyakuCodeStart ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCodeEnd", YoyakuCodeEnd ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                T_NANIDO t_NANIDO;
                // The unboxing cast succeeds only when the column comes back as a SQL int.
                t_NANIDO.Nanido = (int)sqlDataReader["難易度"];
                lstNANIDO.Add(t_NANIDO);
            }
            bRtn = true;

            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// 予約削除テーブルへ削除対象を移動し、
        /// 予約テーブルから削除する
        /// </summary>
        /// <param name="YOYAKUCODE"></param>
        /// <param name="KOKYAKUCODE"></param>
        /// <returns></returns>
        public int DeleteYoyakuInfoSQL(string YOYAKUCODE, string KOKYAKUCODE)
        {
            // Ends up holding only the row count of the last statement, the WEB予約更新確認テーブル update,
            // not the number of reservations copied or deleted.
            int iRtn = 0;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            sqlCommand.Connection = m_sqlConnection_WEB;
            // The copy, the delete and the flag update run on one command in one transaction, so
            // their effects become visible together at Commit. An exception in any of them leaves
            // the method before Commit is reached.
            sqlCommand.Transaction = m_sqlConnection_WEB.BeginTransaction();
            // Parameters are added once and reused by all three statements that follow.
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@YoyakuCode", YOYAKUCODE ?? "");
            sqlCommand.Parameters.AddWithValue("@KokyakuCode", KOKYAKUCODE ?? "");

            // Copies the matching 予約テーブル rows into WEB予約削除テーブル, column for column, before they are
            // deleted.
            string SQLSelect = " insert into";
            SQLSelect += " WEB予約削除テーブル";
            SQLSelect += " (";
            SQLSelect += " 店舗コード, 予約コード, 顧客コード, 予約時間, 予約分数, 顧客名, 予約日, 受付日, 受付時間, 来店時間, 開始時間, 終了時間, マス目, 技術コード, 技術者コード, 椅子コード, 新規区分, 指名区分, 予約区分, 仮売上_FLG, 受付者コード, 予約時間_sub, 予約分数_sub, マス目_sub, 技術コード_sub, 技術者コード_sub, 椅子コード_sub, 予約時間_sub2, 予約分数_sub2, マス目_sub2, 技術コード_sub2, 技術者コード_sub2, 椅子コード_sub2, 来店動機, 取得日時, 紹介者コード, 紹介者, 誕生年, 誕生月, 誕生日, 指名区分_sub, 指名区分_sub2, 予約時間_sub3, 技術コード_sub3, 技術者コード_sub3, マス目_sub3, 予約分数_sub3, 椅子コード_sub3, 指名区分_sub3, 予約時間_sub4, 技術コード_sub4, 技術者コード_sub4, マス目_sub4, 予約分数_sub4, 椅子コード_sub4, 指名区分_sub4, 予約時間_sub5, 技術コード_sub5, 技術者コード_sub5, マス目_sub5, 予約分数_sub5, 椅子コード_sub5, 指名区分_sub5, コメント, キャンセル待ちFLG, 時間チェック対象, 椅子コード_前, 椅子コード_後, 椅子コード_sub_前, 椅子コード_sub_後, 椅子コード_sub2_前, 椅子コード_sub2_後, 椅子コード_sub3_前, 椅子コード_sub3_後, 椅子コード_sub4_前, 椅子コード_sub4_後, 椅子コード_sub5_前, 椅子コード_sub5_後, グループ, 予約取得日時, 更新日時";
            SQLSelect += " )";
            SQLSelect += " select";
            SQLSelect += " 店舗コード, 予約コード, 顧客コード, 予約時間, 予約分数, 顧客名, 予約日, 受付日, 受付時間, 来店時間, 開始時間, 終了時間, マス目, 技術コード, 技術者コード, 椅子コード, 新規区分, 指名区分, 予約区分, 仮売上_FLG, 受付者コード, 予約時間_sub, 予約分数_sub, マス目_sub, 技術コード_sub, 技術者コード_sub, 椅子コード_sub, 予約時間_sub2, 予約分数_sub2, マス目_sub2, 技術コード_sub2, 技術者コード_sub2, 椅子コード_sub2, 来店動機, 取得日時, 紹介者コード, 紹介者, 誕生年, 誕生月, 誕生日, 指名区分_sub, 指名区分_sub2, 予約時間_sub3, 技術コード_sub3, 技術者コード_sub3, マス目_sub3, 予約分数_sub3, 椅子コード_sub3, 指名区分_sub3, 予約時間_sub4, 技術コード_sub4, 技術者コード_sub4, マス目_sub4, 予約分数_sub4, 椅子コード_sub4, 指名区分_sub4, 予約時間_sub5, 技術コード_sub5, 技術者コード_sub5, マス目_sub5, 予約分数_sub5, 椅子コード_sub5, 指名区分_sub5, コメント, キャンセル待ちFLG, 時間チェック対象, 椅子コード_前, 椅子コード_後, 椅子コード_sub_前, 椅子コード_sub_後, 椅子コード_sub2_前, 椅子コード_sub2_後, 椅子コード_sub3_前, 椅子コード_sub3_後, 椅子コード_sub4_前, 椅子コード_sub4_後, 椅子コード_sub5_前, 椅子コード_sub5_後, グループ,";
            // The last two target columns, 予約取得日時 and 更新日時, receive null and the server's current
            // time instead of copied values.
            SQLSelect += "         null, getdate()";
            SQLSelect += " from";
            SQLSelect += " 予約テーブル";
            SQLSelect += " where";
            // Rows must match store, reservation code and customer code together. A reservation
            // code that belongs to a different customer copies nothing and deletes nothing.
            SQLSelect += " 店舗コード = @TenpoCode and";
            SQLSelect += " 予約コード = @YoyakuCode and";
            SQLSelect += " 顧客コード = @KokyakuCode";
            SQLSelect += " ;";

            sqlCommand.CommandText = SQLSelect;
            iRtn = sqlCommand.ExecuteNonQuery();

            // The delete uses the same three conditions as the copy, so it removes exactly the
            // rows that were just archived.
            SQLSelect = " delete from";
            SQLSelect += " 予約テーブル";
            SQLSelect += " where";
            SQLSelect += " 店舗コード = @TenpoCode and";
            SQLSelect += " 予約コード = @YoyakuCode and";
            SQLSelect += " 顧客コード = @KokyakuCode";
            SQLSelect += " ;";

            sqlCommand.CommandText = SQLSelect;
            iRtn = sqlCommand.ExecuteNonQuery();

            // Sets 更新FLG to '1' and stamps 更新日 for every WEB予約更新確認テーブル row of the store, even when
            // no reservation matched.
            SQLSelect = " update ";
            SQLSelect += " WEB予約更新確認テーブル";
            SQLSelect += " set";
            SQLSelect += " 更新FLG = '1',";
            SQLSelect += " 更新日 = getdate()";
            SQLSelect += " where";
            SQLSelect += " 店舗コード = @TenpoCode";
            SQLSelect += " ;";

            sqlCommand.CommandText = SQLSelect;
            iRtn = sqlCommand.ExecuteNonQuery();
            sqlCommand.Transaction.Commit();
            m_sqlConnection_WEB.Close();

            return iRtn;
        }

        /// <summary>
        /// 対象顧客さまの予約情報を取得する
        /// </summary>
        /// <param name="CUSTOMERCODE"></param>
        /// <param name="lstYOYAKU_INFO"></param>
        /// <returns></returns>
        public bool GetYoyakuInfoSQL(string CUSTOMERCODE, List<T_YOYAKU_INFO> lstYOYAKU_INFO)
        {
            // Returns true only when at least one reservation is added to the caller's list.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            string SQLSelect = " SELECT";
            SQLSelect += " yo.予約コード";
            SQLSelect += ",yo.予約日";
            SQLSelect += ",yo.予約時間";
            SQLSelect += ",yo.予約分数";
            SQLSelect += ",gi.難易度";
            SQLSelect += ",gi.技術商品名";
            SQLSelect += ",ISNULL(ju.WEB予約呼名, ju.従業者名) AS 技術者名";
            SQLSelect += ",we2.コード名";
            SQLSelect += " FROM 予約テーブル yo";
            SQLSelect += " INNER JOIN 予約技術商品マスタ gi";
            SQLSelect += " ON yo.店舗コード = gi.店舗コード";
            SQLSelect += " AND yo.技術コード = gi.技術商品コード";
            SQLSelect += " INNER JOIN 従業者マスタ AS ju";
            // 従業者マスタ is matched on 社員番号 alone, without the store code, unlike the other joins
            // here.
            SQLSelect += " ON yo.技術者コード = ju.社員番号";
            SQLSelect += " INNER JOIN 予約技術商品WEB予約区分マスタ AS we";
            SQLSelect += " ON yo.店舗コード = we.店舗コード";
            SQLSelect += " AND yo.技術コード = we.技術商品コード";
            SQLSelect += " INNER JOIN WEB予約区分マスタ AS we2";
            SQLSelect += " ON we.WEB予約区分コード = we2.コード";
            SQLSelect += " WHERE yo.店舗コード = @TenpoCode";
            // Style 112 renders the server date as eight digits (yyyymmdd). Appending '0000' gives
            // a twelve-character lower bound that is compared with 予約コード as text.
            SQLSelect += " AND yo.予約コード >= CONVERT(NVARCHAR, GETDATE(), 112) + '0000' ";
            SQLSelect += " AND yo.顧客コード = @CustomerCode";
            SQLSelect += " AND yo.技術コード LIKE '11%'";
            // Keeps reservations with no recorded arrival time, with an "11" technique prefix and
            // with レッスンFLG 0.
            SQLSelect += " AND yo.来店時間 IS NULL";
            SQLSelect += " AND gi.レッスンFLG = 0";
            // Adding 予約日 and 予約時間 forms the start moment, so only reservations that start after
            // the server's current time remain. Results are sorted by date, then time.
            SQLSelect += " AND yo.予約日 + yo.予約時間 > GETDATE()";
            SQLSelect += " ORDER BY yo.予約日, yo.予約時間";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@CustomerCode", CUSTOMERCODE ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                T_YOYAKU_INFO t_YOYAKU_INFO;
                t_YOYAKU_INFO.YoyakuCode = (sqlDataReader["予約コード"] is DBNull) ? "" : (string)sqlDataReader["予約コード"];
                // The date is formatted as yyyy/MM/dd with a trailing space and the time as
                // HH:mm:ss, so YoyakuDate + YoyakuTime forms one date-time string.
                t_YOYAKU_INFO.YoyakuDate = (sqlDataReader["予約日"] is DBNull) ? "" : ((DateTime)sqlDataReader["予約日"]).ToString("yyyy/MM/dd ");
                t_YOYAKU_INFO.YoyakuTime = (sqlDataReader["予約時間"] is DBNull) ? "" : ((DateTime)sqlDataReader["予約時間"]).ToString("HH:mm:ss");
                t_YOYAKU_INFO.YoyakuFunsuu = (sqlDataReader["予約分数"] is DBNull) ? 0 : (int)sqlDataReader["予約分数"];
                t_YOYAKU_INFO.Nanido = (sqlDataReader["難易度"] is DBNull) ? 0 : (int)sqlDataReader["難易度"];
                t_YOYAKU_INFO.LessonName = (sqlDataReader["技術商品名"] is DBNull) ? "" : (string)sqlDataReader["技術商品名"];
                t_YOYAKU_INFO.Kousi = (sqlDataReader["技術者名"] is DBNull) ? "" : (string)sqlDataReader["技術者名"];
                t_YOYAKU_INFO.Keitou = (sqlDataReader["コード名"] is DBNull) ? "" : (string)sqlDataReader["コード名"];
                lstYOYAKU_INFO.Add(t_YOYAKU_INFO);
                bRtn = true;
            }
            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// システム管理テーブルからWEB予約チェック時間と会社IDを取得する
        /// </summary>
        public bool GetSystemManageSQL(ref T_SYSTEMMANAGE tSYSTEMMANAGE)
        {
            // Returns true whenever the query runs. With no rows, the struct keeps whatever values
            // it already had.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            String SQLSelect = " SELECT";
            // ISNULL maps a null check time to 0, so the int cast below never meets DBNull.
            SQLSelect += " ISNULL(WEB予約チェック時間,0) AS WEB予約チェック時間,";
            SQLSelect += " BESTグループ会社ID";
            SQLSelect += " FROM";
            SQLSelect += " システム管理テーブル;";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            // Every row of システム管理テーブル is read with no filter. If there are several, the last row's
            // values are the ones left in the struct.
            while (sqlDataReader.Read())
            {
                tSYSTEMMANAGE.WebYoyakuCheckTime = (int)sqlDataReader["WEB予約チェック時間"];
                tSYSTEMMANAGE.CompanyCode = (sqlDataReader["BESTグループ会社ID"] is DBNull) ? "" : (string)sqlDataReader["BESTグループ会社ID"];
            }

            bRtn = true;
            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// 定休日登録テーブルより店舗休日を取得する
        /// </summary>
        /// <param name="RegularHoliday"></param>
        /// <returns></returns>
        public bool GetRegularHolidaySQL(ref string RegularHoliday)
        {
            // Returns true whenever the query runs. RegularHoliday changes only when a row for
            // today exists, and otherwise keeps the caller's value.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            String SQLSelect = " SELECT";
            SQLSelect += " 定休日";
            SQLSelect += " FROM";
            SQLSelect += " 定休日登録テーブル";
            SQLSelect += " WHERE";
            SQLSelect += " 店舗コード = @TenpoCode AND";
            // Style 112 renders today's server date as yyyymmdd, so a row matches only when the
            // store has registered today itself in 定休日登録テーブル.
            SQLSelect += " 定休日 = CONVERT(CHAR(10),GETDATE(),112)";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

            while (sqlDataReader.Read())
            {
                // ToString gives the column's text form whatever its SQL type. If several rows
                // match, the last one wins.
                RegularHoliday = sqlDataReader["定休日"].ToString();
            }

            bRtn = true;
            m_sqlConnection_WEB.Close();

            return bRtn;
        }
        /// <summary>
        /// 来店予約を確認し予約情報を登録出来るかの判定を返す
        /// </summary>
        /// <param name="CUSTOMERCODE"></param>
        /// <param name="YOYAKUKANOU"></param>
        /// <param name="KAISUU"></param>
        /// <param name="TICKETMINSTART"></param>
        /// <param name="TICKETMAXSTART"></param>
        /// <param name="bMIRAITEN"></param>
        /// <param name="bKIGENGAI"></param>
        /// <returns></returns>
        public bool GetLastRaitenSQL(string CUSTOMERCODE, int YOYAKUKANOU, int KAISUU, string TICKETMINSTART, string TICKETMAXSTART, ref bool bMIRAITEN, ref bool bKIGENGAI)
        {
            // Runs up to three counts of the customer's future, not-yet-visited reservations with
            // an "11" technique prefix: dated before the ticket window, dated after it, and dated
            // from its start onward. bKIGENGAI is set when a reservation falls outside the window.
            // bMIRAITEN ends false when a limit is hit and true otherwise. Every path that
            // completes returns true.
            bool bRtn = false;

            // An empty bound becomes a far-past or far-future date, which leaves that side of the
            // window open. Null bounds are not replaced here and are bound as empty strings below.
            if (TICKETMINSTART == "")
                TICKETMINSTART = "1900/01/01";

            if (TICKETMAXSTART == "")
                TICKETMAXSTART = "2999/12/31";

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            string SQLSelect = "";

            // @Now comes from the application's clock rather than GETDATE(). The five parameters
            // are added once and shared by all three queries.
            sqlCommand.Parameters.AddWithValue("@Now", System.DateTime.Now);
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@CustomerCode", CUSTOMERCODE ?? "");
            sqlCommand.Parameters.AddWithValue("@TicketMinStart", TICKETMINSTART ?? "");
            sqlCommand.Parameters.AddWithValue("@TicketMaxStart", TICKETMAXSTART ?? "");

            SQLSelect = "SELECT";
            SQLSelect += " COUNT(予約コード) AS 予約数";
            SQLSelect += " FROM";
            SQLSelect += " 予約テーブル";
            SQLSelect += " WHERE";
            SQLSelect += " 予約日 + 予約時間 > @Now AND";
            SQLSelect += " 店舗コード = @TenpoCode AND";
            SQLSelect += " 顧客コード = @CustomerCode AND";
            SQLSelect += " 技術コード LIKE '11%' AND";
            // First count: future reservations dated before the window start.
            SQLSelect += " 予約日 < @TicketMinStart AND";
            SQLSelect += " 来店時間 IS NULL";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                // A count above zero sets bKIGENGAI. With YOYAKUKANOU at 0 or below, the method
                // returns here with bMIRAITEN false; otherwise it goes on to the next check.
                // Example: one early reservation and YOYAKUKANOU = 0 returns true with bKIGENGAI
                // true and bMIRAITEN false.
                if ((int)sqlDataReader["予約数"] > 0)
                {
                    bKIGENGAI = true;
                    if (YOYAKUKANOU > 0)
                        break;

                    bMIRAITEN = false;
                    m_sqlConnection_WEB.Close();
                    return true;
                }
                // COUNT always returns exactly one row, so the loop body runs once and break
                // leaves after that row.
                break;
            }
            // Closing and reopening lets the same command open a new reader on the connection.
            m_sqlConnection_WEB.Close();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            SQLSelect = "SELECT";
            SQLSelect += " COUNT(予約コード) AS 予約数";
            SQLSelect += " FROM";
            SQLSelect += " 予約テーブル";
            SQLSelect += " WHERE";
            SQLSelect += " 予約日 + 予約時間 > @Now AND";
            SQLSelect += " 店舗コード = @TenpoCode AND";
            SQLSelect += " 顧客コード = @CustomerCode AND";
            SQLSelect += " 技術コード LIKE '11%' AND";
            // Second count: future reservations dated after the window end, handled the same way
            // as the first count.
            SQLSelect += " 予約日 > @TicketMaxStart AND";
            SQLSelect += " 来店時間 IS NULL";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                if ((int)sqlDataReader["予約数"] > 0)
                {
                    bKIGENGAI = true;
                    if (YOYAKUKANOU > 0)
                        break;

                    bMIRAITEN = false;
                    m_sqlConnection_WEB.Close();
                    return true;
                }
                break;
            }
            m_sqlConnection_WEB.Close();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            SQLSelect = "SELECT";
            SQLSelect += " COUNT(予約コード) AS 予約数";
            SQLSelect += " FROM";
            SQLSelect += " 予約テーブル";
            SQLSelect += " WHERE";
            SQLSelect += " 予約日 + 予約時間 > @Now AND";
            SQLSelect += " 店舗コード = @TenpoCode AND";
            SQLSelect += " 顧客コード = @CustomerCode AND";
            SQLSelect += " 技術コード LIKE '11%' AND";
            // Third count has no upper bound, so reservations after @TicketMaxStart are counted
            // here as well as those inside the window.
            SQLSelect += " 予約日 >= @TicketMinStart AND";
            SQLSelect += " 来店時間 IS NULL";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                // A count above KAISUU sets bMIRAITEN false and returns. Example: with KAISUU = 2,
                // a count of 3 returns at once, while a count of 2 goes on to set bMIRAITEN true.
                if ((int)sqlDataReader["予約数"] > KAISUU)
                {
                    bMIRAITEN = false;
                    m_sqlConnection_WEB.Close();
                    return true;
                }
                break;
            }

            // Reached only when no check returned early. bKIGENGAI may already be true from an
            // earlier count when YOYAKUKANOU was positive.
            bMIRAITEN = true;
            bRtn = true;
            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// 対象顧客さまのチケット情報を取得する
        /// </summary>
        /// <param name="CUSTOMERCODE"></param>
        /// <param name="EXPIRATION_DATE"></param>
        /// <param name="lstTICKET_INFO"></param>
        /// <returns></returns>
        public bool GetTicketInfoSQL(string CUSTOMERCODE, string EXPIRATION_DATE, List<T_TICKET_INFO> lstTICKET_INFO)
        {
            // Returns true only when at least one ticket row is added to the caller's list.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            // Two unioned branches build per-sale rows: the first counts purchase rows as 購入 and
            // matched チケット返金履歴テーブル rows as 返金, the second counts matched チケット回収履歴テーブル rows as 回収.
            // The outer GROUP BY sums them so each sale and ticket combination gets one row with
            // all totals.
            string SQLSelect = "SELECT";
            SQLSelect += " チケット売上伝票コード";
            SQLSelect += ",チケット発行No";
            SQLSelect += ",チケットコード";
            SQLSelect += ",チケット名";
            SQLSelect += ",チケットパターンコード";
            SQLSelect += ",パターン名";
            SQLSelect += ",SUM(購入)AS 購入計";
            // 残計 = 購入計 − (回収計 + 返金計). For example, 10 purchase rows, 3 collection rows and 1
            // refund row give 6.
            SQLSelect += ",SUM(購入) - (SUM(回収) + SUM(返金)) AS 残計";
            SQLSelect += ",SUM(回収) AS 回収計";
            SQLSelect += ",SUM(返金) AS 返金計";
            SQLSelect += ",有効期限";
            SQLSelect += ",金額";
            SQLSelect += ",開始日";
            SQLSelect += " FROM";
            SQLSelect += " (";
            SQLSelect += " SELECT";
            SQLSelect += " tmp.チケット売上伝票コード";
            // MIN(LEFT(..., 8)) keeps the smallest eight-character prefix of the issue numbers in
            // the group, so this column holds at most eight characters.
            SQLSelect += " ,MIN(LEFT(tmp.チケット発行No, 8)) AS チケット発行No";
            SQLSelect += " ,tmp.チケットコード";
            SQLSelect += " ,tmp.チケット名";
            SQLSelect += " ,tmp.チケットパターンコード";
            SQLSelect += " ,tmp.パターン名";
            SQLSelect += " ,COUNT(tmp.チケット発行No) AS 購入";
            SQLSelect += " ,0 AS 残";
            SQLSelect += " ,0 AS 回収";
            // COUNT on the joined refund column skips the nulls from unmatched LEFT JOIN rows, so
            // only actual refund rows are counted.
            SQLSelect += " ,COUNT(hen.チケット発行No) AS 返金";
            SQLSelect += " ,tmp.有効期限";
            SQLSelect += " ,tmp.金額";
            SQLSelect += " ,tmp.開始日";
            SQLSelect += " FROM";
            SQLSelect += " (";
            SQLSelect += "  SELECT";
            SQLSelect += "   チケット購入履歴テーブル.店舗コード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケット売上伝票コード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケット発行No";
            SQLSelect += "  ,チケット購入履歴テーブル.チケットコード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケットパターンコード";
            SQLSelect += "  ,CASE WHEN 技術商品マスタ.技術商品名正式名称 IS NULL THEN 技術商品マスタ.技術商品名 ELSE 技術商品マスタ.技術商品名正式名称 END AS パターン名";
            SQLSelect += "  ,チケット売上明細テーブル.有効期限";
            SQLSelect += "  ,チケット購入履歴テーブル.金額";
            SQLSelect += "  ,チケット購入履歴テーブル.開始日";
            SQLSelect += "  ,チケット売上明細テーブル.チケット名";
            SQLSelect += "  FROM チケット購入履歴テーブル";
            SQLSelect += "  LEFT OUTER JOIN チケット売上テーブル ON チケット購入履歴テーブル.店舗コード = チケット売上テーブル.店舗コード";
            SQLSelect += "  AND チケット購入履歴テーブル.チケット売上伝票コード = チケット売上テーブル.チケット売上伝票コード";
            SQLSelect += "  LEFT OUTER JOIN チケット売上明細テーブル ON チケット売上テーブル.店舗コード = チケット売上明細テーブル.店舗コード";
            SQLSelect += "  AND チケット売上テーブル.チケット売上伝票コード = チケット売上明細テーブル.チケット売上伝票コード";
            SQLSelect += "  LEFT OUTER JOIN チケットマスタ ON チケット売上明細テーブル.チケットコード = チケットマスタ.チケットコード";
            SQLSelect += "  LEFT OUTER JOIN 技術商品マスタ ON チケット購入履歴テーブル.店舗コード = 技術商品マスタ.店舗コード";
            SQLSelect += "  AND チケット購入履歴テーブル.チケットパターンコード = 技術商品マスタ.技術商品コード";
            // Filtering on チケット売上テーブル and チケット売上明細テーブル columns drops purchase rows with no
            // matching sale or sale detail, so those left joins act like inner joins.
            SQLSelect += "  WHERE チケット売上テーブル.店舗コード = @TenpoCode";
            SQLSelect += "  AND チケット売上テーブル.顧客コード = @CustomerCode";
            // @ExpirationDate is sent as a string, empty if null. Only sale details whose 有効期限 is
            // on or after it are included.
            SQLSelect += "  AND チケット売上明細テーブル.有効期限 >= @ExpirationDate";
            // Keeps pattern codes starting with "11", or between '15910' and '15919' by
            // comparison, in both branches.
            SQLSelect += "  AND (チケット購入履歴テーブル.チケットパターンコード LIKE '11%' OR チケット購入履歴テーブル.チケットパターンコード BETWEEN '15910' AND '15919')";
            SQLSelect += "  ) AS tmp";
            SQLSelect += "  LEFT OUTER JOIN チケット返金履歴テーブル AS hen ON tmp.店舗コード = hen.店舗コード";
            SQLSelect += "  AND tmp.チケット発行No = hen.チケット発行No";
            SQLSelect += "  GROUP BY";
            SQLSelect += "  tmp.チケット売上伝票コード";
            SQLSelect += "  ,tmp.チケットコード";
            SQLSelect += "  ,tmp.チケット名";
            SQLSelect += "  ,tmp.チケットパターンコード";
            SQLSelect += "  ,tmp.パターン名";
            SQLSelect += "  ,tmp.有効期限";
            SQLSelect += "  ,tmp.金額";
            SQLSelect += "  ,tmp.開始日";

            // UNION merges the two branches, and the outer query then sums them into one row per
            // ticket group.
            SQLSelect += " UNION";
            SQLSelect += " SELECT";
            SQLSelect += "  tmp.チケット売上伝票コード";
            SQLSelect += " ,MIN(LEFT(tmp.チケット発行No, 8)) AS チケット発行No";
            SQLSelect += " ,tmp.チケットコード";
            SQLSelect += " ,tmp.チケット名";
            SQLSelect += " ,tmp.チケットパターンコード";
            SQLSelect += " ,tmp.パターン名";
            SQLSelect += " ,0 AS 購入";
            SQLSelect += " ,0 AS 残";
            SQLSelect += " ,COUNT(tmp.チケット発行No) AS 回収";
            SQLSelect += " ,0 AS 返金";
            SQLSelect += " ,tmp.有効期限";
            SQLSelect += " ,tmp.金額";
            SQLSelect += " ,tmp.開始日";
            SQLSelect += " FROM";
            SQLSelect += " (";
            SQLSelect += "  SELECT";
            SQLSelect += "   チケット購入履歴テーブル.店舗コード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケット売上伝票コード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケット発行No";
            SQLSelect += "  ,チケット購入履歴テーブル.チケットコード";
            SQLSelect += "  ,チケット購入履歴テーブル.チケットパターンコード";
            SQLSelect += "  ,CASE WHEN 技術商品マスタ.技術商品名正式名称 IS NULL THEN 技術商品マスタ.技術商品名 ELSE 技術商品マスタ.技術商品名正式名称 END AS パターン名";
            SQLSelect += "  ,チケット売上明細テーブル.有効期限";
            SQLSelect += "  ,チケット購入履歴テーブル.金額";
            SQLSelect += "  ,チケット購入履歴テーブル.開始日";
            SQLSelect += "  ,チケット売上明細テーブル.チケット名";
            SQLSelect += "  FROM チケット購入履歴テーブル";
            SQLSelect += "  LEFT OUTER JOIN チケット売上テーブル ON チケット購入履歴テーブル.店舗コード = チケット売上テーブル.店舗コード";
            SQLSelect += "  AND チケット購入履歴テーブル.チケット売上伝票コード = チケット売上テーブル.チケット売上伝票コード";
            SQLSelect += "  LEFT OUTER JOIN チケット売上明細テーブル ON チケット売上テーブル.店舗コード = チケット売上明細テーブル.店舗コード";
            SQLSelect += "  AND チケット売上テーブル.チケット売上伝票コード = チケット売上明細テーブル.チケット売上伝票コード";
            SQLSelect += "  LEFT OUTER JOIN チケットマスタ ON チケット売上明細テーブル.チケットコード = チケットマスタ.チケットコード";
            SQLSelect += "  LEFT OUTER JOIN 技術商品マスタ ON チケット購入履歴テーブル.店舗コード = 技術商品マスタ.店舗コード";
            SQLSelect += "  AND チケット購入履歴テーブル.チケットパターンコード = 技術商品マスタ.技術商品コード";
            SQLSelect += "  WHERE チケット売上テーブル.店舗コード = @TenpoCode";
            SQLSelect += "  AND チケット売上テーブル.顧客コード = @CustomerCode";
            SQLSelect += "  AND チケット売上明細テーブル.有効期限 >= @ExpirationDate";
            SQLSelect += "  AND (チケット購入履歴テーブル.チケットパターンコード LIKE '11%' OR チケット購入履歴テーブル.チケットパターンコード BETWEEN '15910' AND '15919')";
            SQLSelect += "  ) AS tmp";
            SQLSelect += "  LEFT OUTER JOIN チケット回収履歴テーブル AS ti ON tmp.店舗コード = ti.店舗コード";
            SQLSelect += "  AND tmp.チケット発行No = ti.チケット発行No";
            // Filtering ti.仮売上FLG = '0' in WHERE removes purchases with no matching collection
            // row, so this branch yields rows only for tickets with at least one such collection.
            SQLSelect += "  WHERE ti.仮売上FLG = '0'";
            SQLSelect += "  GROUP BY";
            // This branch also groups by 店舗コード. Both branches are already limited to one store, so
            // their groups line up.
            SQLSelect += "   tmp.店舗コード";
            SQLSelect += "  ,tmp.チケット売上伝票コード";
            SQLSelect += "  ,tmp.チケットコード";
            SQLSelect += "  ,tmp.チケット名";
            SQLSelect += "  ,tmp.チケットパターンコード";
            SQLSelect += "  ,tmp.パターン名";
            SQLSelect += "  ,tmp.有効期限";
            SQLSelect += "  ,tmp.金額";
            SQLSelect += "  ,tmp.開始日";
            SQLSelect += " ) AS TICKET";
            SQLSelect += " GROUP BY";
            SQLSelect += "  TICKET.チケット売上伝票コード";
            SQLSelect += " ,TICKET.チケット発行No";
            SQLSelect += " ,TICKET.チケットコード";
            SQLSelect += " ,TICKET.チケット名";
            SQLSelect += " ,TICKET.チケットパターンコード";
            SQLSelect += " ,TICKET.パターン名";
            SQLSelect += " ,TICKET.有効期限";
            SQLSelect += " ,TICKET.金額";
            SQLSelect += " ,TICKET.開始日";
            // Sorted by expiry, then amount, then sale slip code, and the list keeps that order.
            SQLSelect += " ORDER BY TICKET.有効期限, TICKET.金額, TICKET.チケット売上伝票コード";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@CustomerCode", CUSTOMERCODE ?? "");
            sqlCommand.Parameters.AddWithValue("@ExpirationDate", EXPIRATION_DATE ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                T_TICKET_INFO t_TICKET_INFO;
                // Only パターン名, 有効期限 and 開始日 are checked for DBNull. The other columns are unboxed
                // directly, so their SQL types must match these casts.
                t_TICKET_INFO.TicketSaleSlipCode = (string)sqlDataReader["チケット売上伝票コード"];
                t_TICKET_INFO.TicketIssueNo = (string)sqlDataReader["チケット発行No"];
                t_TICKET_INFO.TicketCode = (string)sqlDataReader["チケットコード"];
                t_TICKET_INFO.TicketName = (string)sqlDataReader["チケット名"];
                t_TICKET_INFO.TicketPatternCode = (string)sqlDataReader["チケットパターンコード"];
                t_TICKET_INFO.TicketPatternName = (sqlDataReader["パターン名"] is DBNull) ? "" : (string)sqlDataReader["パターン名"];
                // In SQL Server, SUM over int counts returns int, which matches these unboxing
                // casts.
                t_TICKET_INFO.Purchase = (int)sqlDataReader["購入計"];
                t_TICKET_INFO.Remain = (int)sqlDataReader["残計"];
                t_TICKET_INFO.Recovery = (int)sqlDataReader["回収計"];
                t_TICKET_INFO.Refund = (int)sqlDataReader["返金計"];
                // ExpirationDate and StartDate are nullable, and DBNull maps to null.
                if (sqlDataReader["有効期限"] is DBNull)
                {
                    t_TICKET_INFO.ExpirationDate = null;
                }
                else
                {
                    t_TICKET_INFO.ExpirationDate = (System.DateTime)sqlDataReader["有効期限"];
                }
                t_TICKET_INFO.Amount = (decimal)sqlDataReader["金額"];
                if (sqlDataReader["開始日"] is DBNull)
                {
                    t_TICKET_INFO.StartDate = null;
                }
                else
                {
                    t_TICKET_INFO.StartDate = (System.DateTime)sqlDataReader["開始日"];
                }
                lstTICKET_INFO.Add(t_TICKET_INFO);
                bRtn = true;
            }
            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// 予約日ごとの予約数を取得する
        /// </summary>
        /// <param name="CUSTOMERCODE"></param>
        /// <param name="lstAPPOINTOMENT_LIST_COUNT"></param>
        /// <returns></returns>
        public bool GetAppointomentListCountSQL(string CUSTOMERCODE, System.DateTime FIXED_DATE, int DATE_CONDITION, bool COME_CONTAIN, List<T_APPOINTOMENT_LIST_COUNT> lstAPPOINTOMENT_LIST_COUNT)
        {
            // Returns true only when at least one per-date count is added to the caller's list.
            bool bRtn = false;

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            // Counts the customer's not-yet-visited reservations per 予約日, from FIXED_DATE onward.
            String SQLSelect = "SELECT";
            SQLSelect += " 予約テーブル.予約日";
            SQLSelect += ",COUNT(*) AS 予約数";
            SQLSelect += " FROM 予約テーブル";
            SQLSelect += " LEFT OUTER JOIN レッスンテーブル ON 予約テーブル.店舗コード = レッスンテーブル.店舗コード";
            SQLSelect += " AND 予約テーブル.レッスンコード = レッスンテーブル.予約コード";
            SQLSelect += " LEFT OUTER JOIN 従業者マスタ ON 予約テーブル.店舗コード = 従業者マスタ.店舗コード";
            SQLSelect += " AND 予約テーブル.技術者コード = 従業者マスタ.社員番号";
            SQLSelect += " LEFT OUTER JOIN 予約技術商品マスタ ON 予約テーブル.店舗コード = 予約技術商品マスタ.店舗コード";
            SQLSelect += " AND 予約テーブル.技術コード = 予約技術商品マスタ.技術商品コード";
            SQLSelect += " WHERE 予約テーブル.店舗コード=@TenpoCode";
            SQLSelect += " AND 予約テーブル.顧客コード=@CustomerCode";
            // These WHERE conditions on 予約技術商品マスタ columns drop reservations with no matching
            // master row, so that left join behaves as an inner join.
            SQLSelect += " AND 予約技術商品マスタ.技術商品コード LIKE '11%'";
            SQLSelect += " AND 予約技術商品マスタ.レッスンFLG = '0'";
            // Date plus time is compared with >=, so a reservation starting exactly at FIXED_DATE
            // is included.
            SQLSelect += " AND 予約テーブル.予約日 + 予約テーブル.予約時間 >= @FixedDate";
            SQLSelect += " AND 予約テーブル.来店時間 IS NULL";
            SQLSelect += " GROUP BY 予約テーブル.予約日";
            SQLSelect += ";";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            sqlCommand.Parameters.AddWithValue("@CustomerCode", CUSTOMERCODE ?? "");
            sqlCommand.Parameters.AddWithValue("@FixedDate", FIXED_DATE);
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            while (sqlDataReader.Read())
            {
                // default() zeroes the struct before its fields are set from the row.
                T_APPOINTOMENT_LIST_COUNT t_APPOINTOMENT_LIST_COUNT = default(T_APPOINTOMENT_LIST_COUNT);
                if (sqlDataReader["予約日"] is DBNull)
                {
                    t_APPOINTOMENT_LIST_COUNT.AppointomentDay = null;
                }
                else
                {
                    t_APPOINTOMENT_LIST_COUNT.AppointomentDay = (System.DateTime)sqlDataReader["予約日"];
                }
                // A null count falls back to 0.
                t_APPOINTOMENT_LIST_COUNT.Count = (sqlDataReader["予約数"] is DBNull) ? 0 : (int)sqlDataReader["予約数"];
                lstAPPOINTOMENT_LIST_COUNT.Add(t_APPOINTOMENT_LIST_COUNT);
                bRtn = true;
            }
            m_sqlConnection_WEB.Close();

            return bRtn;
        }

        /// <summary>
        /// BEST稼働判定
        /// </summary>
        /// <param name="CommunicationState"></param>
        /// <returns></returns>
        public bool GetCommunicationStateSQL(ref bool CommunicationState)
        {
            // Starts by assuming communication is up. It is set false only when every condition
            // below holds for some 処理中テーブル row.
            bool bRtn = false;

            CommunicationState = true;
            //店舗マスタより予約受付開始可能時間、予約可能日受付開始時間、開店時間、閉店時間を取得する。
            T_SHOPMASTER_WEB tSHOPMASTERWEB = new T_SHOPMASTER_WEB();
            // These three helpers each open and close the shared connection themselves, so they
            // must finish before this method opens it below.
            GetShopMasterSQL(ref tSHOPMASTERWEB);
            //システム管理テーブル	WEB予約チェック時間を取得する
            T_SYSTEMMANAGE tSYSTEMMANAGE = new T_SYSTEMMANAGE();
            GetSystemManageSQL(ref tSYSTEMMANAGE);
            //定休日テーブルから休日を取得する
            string RegularHoliday = "";
            // RegularHoliday stays empty unless today is a registered holiday for the store.
            GetRegularHolidaySQL(ref RegularHoliday);

            SqlCommand sqlCommand = new SqlCommand();
            m_sqlConnection_WEB.ConnectionString = m_ConnectStringSQL_WEB;
            m_sqlConnection_WEB.Open();

            String SQLSelect = "SELECT";
            // Style 114 is hh:mi:ss:mmm, and CHAR(2) keeps only the two-digit hour.
            SQLSelect += " CONVERT(CHAR(2),開始日時,114) as 開始時間,";
            SQLSelect += " 開始日時,";
            // Minutes since 開始日時, divided by 60 in integer arithmetic, gives whole hours. For
            // example, 150 minutes gives 2.
            SQLSelect += " DATEDIFF(n,開始日時,GETDATE()) / 60 AS 経過時間";
            SQLSelect += " FROM";
            SQLSelect += " 処理中テーブル";
            SQLSelect += " WHERE";
            // 処理中テーブル rows are matched by ID equal to the store code.
            SQLSelect += " ID = @TenpoCode";

            sqlCommand.Connection = m_sqlConnection_WEB;
            sqlCommand.CommandText = SQLSelect;
            sqlCommand.Parameters.AddWithValue("@TenpoCode", m_TenpoCode ?? "");
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

            while (sqlDataReader.Read())
            {
                // Communication counts as down when the row is at least WebYoyakuCheckTime hours
                // old, the local hour satisfies OpenTime <= hour < CloseTime, 開始日時 is not in the
                // future, and today is not a holiday. Example: "8", "23", a check time of 2, and a
                // row 3 hours old at 14:xx sets false; at 23:xx it stays true.
                if ((int)sqlDataReader["経過時間"] >= tSYSTEMMANAGE.WebYoyakuCheckTime &&
                int.Parse(tSHOPMASTERWEB.OpenTime) <= System.DateTime.Now.Hour && int.Parse(tSHOPMASTERWEB.CloseTime) > System.DateTime.Now.Hour &&
                (System.DateTime)sqlDataReader["開始日時"] <= System.DateTime.Now)
                {
                    if (RegularHoliday == "")
                    {
                        CommunicationState = false;
                    }
                }
            }

            m_sqlConnection_WEB.Close();
            // Returns true once the check completes. The result itself is in CommunicationState.
            bRtn = true;

            return bRtn;
        }
    }
}
