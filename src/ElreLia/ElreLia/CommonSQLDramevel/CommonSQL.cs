/*
 * Reads and changes SQL Server tables for a reservation system through one SqlConnection that each
 * instance keeps for its whole life. The constructor fetches the connection string once. Each
 * query method then sets that string, opens the connection, runs its commands and closes it again.
 * OpenConnection, CloseConnection and InitTran instead let a caller hold the connection open and
 * run its own transactional commands. Lookups fill a caller-owned record passed by ref and return
 * whether a row was found. Deleting a reservation copies its row into a cancellation table under a
 * newly numbered code and into an update history table under a date-prefixed number, then deletes
 * the reservation and its treatment rows.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace CommonSQLDramevel
{
    /// <summary>
    /// Every method works on the single m_sqlConnection, so calls on one instance must not overlap,
    /// since SqlConnection instance members are not thread-safe. A caller that opened the
    /// connection with OpenConnection must call CloseConnection before any Get or Delete method,
    /// because those methods assign ConnectionString and open the connection themselves.
    /// </summary>
    public class CommonSQL
    {
        /// <summary>
        /// Only the constructor reads this object, to obtain the connection string.
        /// </summary>
        private CommonDB.CommonDBConnection m_commonDB;

        /// <summary>
        /// Set once in the constructor and copied into m_sqlConnection.ConnectionString before
        /// every Open. That assignment is only allowed while the connection is closed.
        /// </summary>
        private string m_ConnectStringSQL;                              // データベース接続文字列
        /// <summary>
        /// Created without a connection string and reused for every open and close, so its open or
        /// closed state is shared by all methods of this instance.
        /// </summary>
        private SqlConnection m_sqlConnection;                          // データベース Connectオブジェクト

        /// <summary>
        /// Fetches the connection string here, so a failure inside GetDramevelSQLConnectionString
        /// surfaces when the object is constructed rather than at the first query. No connection is
        /// opened yet.
        /// </summary>
        public CommonSQL()
        {
            // 接続オブジェクト生成
            m_commonDB = new CommonDB.CommonDBConnection();

            // 接続文字列取得
            m_ConnectStringSQL = m_commonDB.GetDramevelSQLConnectionString();

            // 接続オブジェクト生成
            m_sqlConnection = new SqlConnection();
        }

        // ＠＠＠＠＠共通処理定義部＠＠＠＠＠

        /// <summary>
        /// 接続を開く
        /// </summary>
        /// <remarks>
        /// 無
        /// </remarks>
        public void OpenConnection()
        {
            // Assigning ConnectionString throws InvalidOperationException on an open connection,
            // so calling OpenConnection twice without CloseConnection in between fails on this
            // line.
            m_sqlConnection.ConnectionString = m_ConnectStringSQL;  // SQLSERVER
            // Leaves the connection open for InitTran and for caller-built commands. The Get and
            // Delete methods cannot be used until CloseConnection runs.
            m_sqlConnection.Open();
        }

        /// <summary>
        /// 接続を閉じる
        /// </summary>
        /// <remarks>
        /// 無
        /// </remarks>
        public void CloseConnection()
        {
            // Closing an already closed SqlConnection does nothing, so this may be called more
            // than once. Closing also rolls back any transaction from InitTran that the caller has
            // not committed.
            m_sqlConnection.Close();
        }

        /// <summary>
        /// パラメータを追加し、パラメータ名を返す
        /// </summary>
        /// <param name="command">SqlCommand</param>
        /// <param name="value">値</param>
        /// <returns>パラメータ名</returns>
        private static string AddParameter(SqlCommand command, object value)
        {
            // The name comes from the command's current parameter count, so successive calls on
            // one command yield @p0, @p1, @p2 and so on, and a fresh SqlCommand restarts at @p0.
            // Example: after 81 values have been added, the next name is @p81.
            string weName = "@p" + command.Parameters.Count.ToString();
            // A C# null becomes an empty string. DBNull.Value read from a data reader is not null
            // and passes through unchanged, so it reaches the database as SQL NULL. AddWithValue
            // infers the SQL type from the runtime type of the value.
            command.Parameters.AddWithValue(weName, value ?? "");
            // The caller splices the returned name into its SQL text, so each placeholder matches
            // the value just stored under it.
            return weName;
        }

        /// <summary>
        /// トランザクション用のCommandとTransactionを初期化する
        /// </summary>
        /// <param name="command"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool InitTran(ref SqlCommand command, ref SqlTransaction transaction)
        {
            // The method returns true only when both the transaction and the command were created.
            // On false, BeginTransaction failed and neither ref argument has been replaced.
            Boolean weFlg = false;

            try
            {
                // BeginTransaction needs an open connection, so OpenConnection must come first; on
                // a closed connection it throws InvalidOperationException, which the catch turns
                // into false. A second call before the first transaction ends fails the same way,
                // because SqlConnection does not allow parallel transactions. The caller owns the
                // returned transaction and must Commit or Rollback it.
                transaction = m_sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                command = new SqlCommand();
                // SqlClient refuses to execute a command on a connection with a pending
                // transaction unless the command carries that transaction. Setting both here lets
                // the caller just fill in CommandText and parameters.
                command.Connection = m_sqlConnection;
                command.Transaction = transaction;
                weFlg = true;
            }
            catch (Exception)
            {
                // The exception object is discarded; the caller sees only false.
                weFlg = false;
            }

            return weFlg;
        }

        /// <summary>
        /// 管理テーブルを取得します。
        /// </summary>
        /// <param name="tMANAGEMENT">T_MANAGEMENT</param>
        /// <returns>bool</returns> 
        public bool GetManagementSQL(ref T_MANAGEMENT tMANAGEMENT)
        {

            // The method opens and closes its own connection, so it must be called while the
            // connection is closed.
            Boolean weFlg = false;
            SqlCommand weCommand = new SqlCommand();

            // Setting ConnectionString on an open connection throws, so this method must not be
            // called between OpenConnection and CloseConnection. The same rule holds for
            // GetCustomerSQL and DeleteYoyakuInfoSQL.
            m_sqlConnection.ConnectionString = m_ConnectStringSQL;
            m_sqlConnection.Open();

            // SQLSELECT文
            string weSQL = "SELECT";
            // Selects three columns of the management table with no WHERE clause; only the first
            // row returned is used.
            weSQL = weSQL + " 管理テーブル.会員番号";
            weSQL = weSQL + ",管理テーブル.新消費税率";
            weSQL = weSQL + ",管理テーブル.ポイント区分";
            weSQL = weSQL + " FROM 管理テーブル";
            weSQL = weSQL + ";";

            weCommand.Connection = m_sqlConnection;
            weCommand.CommandText = weSQL;
            // The reader is not closed explicitly. Closing the connection below also closes it.
            SqlDataReader weDataReader = weCommand.ExecuteReader();
            // If the table is empty, Read returns false, the record is left untouched and the
            // method returns false.
            if (weDataReader.Read())
            {
                // Unlike the next two columns, this one has no DBNull check. A NULL member number
                // throws InvalidCastException here, before the Close below is reached.
                tMANAGEMENT.MemberNo = (string)weDataReader["会員番号"];
                // Unboxing to float succeeds only when the provider returns System.Single, which
                // is what a SQL Server real column yields. NULL maps to 0.
                tMANAGEMENT.NewTaxRate = weDataReader["新消費税率"] is System.DBNull ? 0 : (float)weDataReader["新消費税率"];
                // A NULL point category becomes an empty string.
                tMANAGEMENT.PointKbn = weDataReader["ポイント区分"] is System.DBNull ? "" : (string)weDataReader["ポイント区分"];
                weFlg = true;
            }
            // Closing the connection also closes the reader opened above.
            m_sqlConnection.Close();

            // True when a row was read, false when the table had none.
            return weFlg;
        }

        /// <summary>
        /// 顧客マスタを取得します。
        /// <param name="CUSTOMERCODE">顧客コード</param>
        /// <param name="tCUSTOMER">T_CUSTOMER</param>
        /// <returns>bool</returns> 
        public bool GetCustomerSQL(string CUSTOMERCODE, ref T_CUSTOMER tCUSTOMER)
        {

            Boolean weFlg = false;
            // A new command per call, so the WHERE parameter below is @p0.
            SqlCommand weCommand = new SqlCommand();

            m_sqlConnection.ConnectionString = m_ConnectStringSQL;
            m_sqlConnection.Open();

            // SQL文
            string weSQL = "SELECT";
            // Reads seven customer columns for one code. The flag columns are only tested for NULL
            // below, never for their value.
            weSQL = weSQL + " 顧客マスタ.顧客コード";
            weSQL = weSQL + ",顧客マスタ.顧客名";
            weSQL = weSQL + ",顧客マスタ.カナ名";
            weSQL = weSQL + ",顧客マスタ.初来店日";
            weSQL = weSQL + ",顧客マスタ.BEST会員FLG";
            weSQL = weSQL + ",顧客マスタ.BEST会員拒否FLG";
            weSQL = weSQL + ",顧客マスタ.BEST退会FLG";
            weSQL = weSQL + " FROM 顧客マスタ";
            // WHERE
            weSQL = weSQL + " WHERE 顧客マスタ.顧客コード=" + AddParameter(weCommand, CUSTOMERCODE);
            // The WHERE clause above created @p0 on weCommand before CommandText was set. A null
            // CUSTOMERCODE becomes an empty string, so it matches only a row whose code is empty.
            weSQL = weSQL + ";";

            weCommand.Connection = m_sqlConnection;
            weCommand.CommandText = weSQL;
            SqlDataReader weDataReader = weCommand.ExecuteReader();
            // Only the first matching row is read. With no match the method returns false and the
            // record is unchanged.
            if (weDataReader.Read())
            {
                // No DBNull check is needed: the row matched on this column by equality, and NULL
                // never satisfies an equality filter.
                tCUSTOMER.CustomerCode = (string)weDataReader["顧客コード"];
                tCUSTOMER.CustomerName = weDataReader["顧客名"] is System.DBNull ? "" : (string)weDataReader["顧客名"];
                tCUSTOMER.CustomerKana = weDataReader["カナ名"] is System.DBNull ? "" : (string)weDataReader["カナ名"];
                // FirstComeDate receives null for a NULL column, so it must be a nullable
                // DateTime. The cast requires the column to come back as System.DateTime.
                if (weDataReader["初来店日"] is System.DBNull)
                {
                    tCUSTOMER.FirstComeDate = null;
                }
                else
                {
                    tCUSTOMER.FirstComeDate = (DateTime)weDataReader["初来店日"];
                }
                // Each of the three flags is true whenever its column is non-NULL, whatever value
                // it holds. For example, a stored 0 still gives true; only NULL gives false.
                tCUSTOMER.BestFlg = weDataReader["BEST会員FLG"] is System.DBNull ? false : true;
                tCUSTOMER.BestDenialFlg = weDataReader["BEST会員拒否FLG"] is System.DBNull ? false : true;
                tCUSTOMER.BestWithdrawalFlg = weDataReader["BEST退会FLG"] is System.DBNull ? false : true;

                weFlg = true;
            }
            // Closing the connection also closes the reader.
            m_sqlConnection.Close();

            // True when the customer was found and the record was filled.
            return weFlg;
        }

        /// <summary>
        /// 予約情報を削除(更新履歴テーブルに登録してから予約テーブルの指定のレコードを削除)します。
        /// </summary>
        /// <param name="YOYAKUCODE">予約コード)</param>
        /// <param name="KOKYAKUCODE">顧客コード</param>
        /// <returns>int</returns> 
        public int DeleteYoyakuInfoSQL(string YOYAKUCODE, string KOKYAKUCODE)
        {

            // Holds the row count of the latest ExecuteNonQuery, not a success flag. Each
            // statement below overwrites it, and the final delete from 予約施術 always runs last, so
            // the caller receives the number of treatment rows removed.
            int weFlg = 0;
            Boolean weYoyakuMaxFlg = false;         // 予約コード最大値フラグ
            Boolean weYoyakuCancelMaxFlg = false;   // 予約キャンセルコード最大値フラグ
            // Each MAX lookup leaves an empty string here when its table has no matching code, and
            // the matching flag stays false.
            string weYoyakuMax = "";                // 予約コード最大値
            string weYoyakuCancelMax = "";          // 予約キャンセルコード最大値
            // The base for the new cancellation code: the higher of the two maxima, later advanced
            // by one. It stays empty when neither table has a code with the same prefix and band.
            string weSaibanCode = "";               // 採番する予約コード
            // The update history number: today's date as yyyyMMdd followed by a four-digit
            // counter.
            string weNo = "";                       // 予約更新履歴NO

            // Used only for the first query. Later steps create new commands, so AddParameter
            // numbering restarts at @p0 each time.
            SqlCommand weCommand = new SqlCommand();

            // --------------DB接続--------------
            m_sqlConnection.ConnectionString = m_ConnectStringSQL;
            // Opened here by the method itself, so the connection must be closed on entry.
            m_sqlConnection.Open();
            // --------------DB接続--------------

            weCommand.Connection = m_sqlConnection;
            // 予約テーブル最大IDを取得
            {
                // SQL文
                string weSQL = " SELECT";
                // MAX returns exactly one row, holding NULL when nothing matches, so the read loop
                // below sees a single row.
                weSQL = weSQL + " MAX(予約コード) AS 予約コード";
                weSQL = weSQL + " FROM 予約テーブル";
                // YOYAKUCODE is treated as an 8-character prefix followed by a numeric suffix. The
                // prefix goes in as a parameter, and the SQL appends '%' for a prefix match. The
                // code needs at least 9 characters with an integer tail; otherwise Substring or
                // int.Parse throws before any SQL runs.
                weSQL = weSQL + " WHERE 予約コード LIKE " + AddParameter(weCommand, YOYAKUCODE.Substring(0, 8)) + " + '%'";
                // Suffixes fall into two bands, below 9000 and from 9000 up, and the search stays
                // within the band of the code being deleted. Example: code 123456780012 has suffix
                // 12, so only 12345678 codes whose last four characters are below 9000 are
                // considered.
                if (int.Parse(YOYAKUCODE.Substring(8)) < 9000)
                {
                    // Right(予約コード, 4) is character data compared with an integer, so SQL Server
                    // converts it to int for the comparison.
                    weSQL = weSQL + " AND Right(予約コード, 4) < 9000";
                }
                else
                {
                    // Upper band: only codes whose last four digits are 9000 or more.
                    weSQL = weSQL + " AND Right(予約コード, 4) >= 9000";
                }
                weSQL = weSQL + ";";

                weCommand.CommandText = weSQL;
                SqlDataReader weDataReader = weCommand.ExecuteReader();
                while (weDataReader.Read())
                {
                    // A NULL maximum becomes an empty string, which leaves the flag false.
                    weYoyakuMax = weDataReader["予約コード"] is System.DBNull ? "" : (string)weDataReader["予約コード"];
                    if (weYoyakuMax != "")
                    {
                        weYoyakuMaxFlg = true;
                    }
                    // Stops after the single aggregate row.
                    break;
                }
            }

            // 予約キャンセルテーブル最大IDを取得
            {
                // A new command so its parameter is again @p0. The reader from the first query is
                // still open on the connection at this point.
                weCommand = new SqlCommand();

                // SQL文
                string weSQL = " SELECT";
                weSQL = weSQL + " MAX(予約コード) AS 予約コード";
                weSQL = weSQL + " FROM 予約キャンセルテーブル";
                // Same prefix and band filter as the first query, applied to the cancellation
                // table. A code may already exist there from an earlier deletion, so both tables
                // must be searched to avoid reusing a number.
                weSQL = weSQL + " WHERE 予約コード LIKE " + AddParameter(weCommand, YOYAKUCODE.Substring(0, 8)) + " + '%'";
                if (int.Parse(YOYAKUCODE.Substring(8)) < 9000)
                {
                    weSQL = weSQL + " AND Right(予約コード, 4) < 9000";
                }
                else
                {
                    weSQL = weSQL + " AND Right(予約コード, 4) >= 9000";
                }
                weSQL = weSQL + ";";

                // Closing the connection also closes the still-open first reader. Without this,
                // another command could not run on the connection while that reader is open, and
                // the ConnectionString assignment below would throw.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                // Runs the cancellation-table MAX query on the freshly opened connection.
                SqlDataReader weDataReader = weCommand.ExecuteReader();
                while (weDataReader.Read())
                {
                    // As above, a NULL maximum leaves the string empty and the flag false.
                    weYoyakuCancelMax = weDataReader["予約コード"] is System.DBNull ? "" : (string)weDataReader["予約コード"];
                    if (weYoyakuCancelMax != "")
                    {
                        weYoyakuCancelMaxFlg = true;
                    }
                    break;
                }
            }

            // 採番する予約コードを決定
            if (weYoyakuMaxFlg && weYoyakuCancelMaxFlg)
            {
                // Both maxima share the 8-character prefix the filter required, so only the
                // numeric suffixes are compared. Example: reservations top out at 123456780012 and
                // cancellations at 123456780015, so 123456780015 is chosen. Equal suffixes pick
                // the cancellation value, which is the same code.
                if (int.Parse(weYoyakuMax.Substring(8)) > int.Parse(weYoyakuCancelMax.Substring(8)))
                {
                    weSaibanCode = weYoyakuMax;
                }
                else
                {
                    weSaibanCode = weYoyakuCancelMax;
                }
            }
            else if (weYoyakuMaxFlg)
            {
                // Only the reservation table had a code in range, so its maximum is used.
                weSaibanCode = weYoyakuMax;
            }
            else if (weYoyakuCancelMaxFlg)
            {
                // Only the cancellation table had a code in range. If neither flag is set,
                // weSaibanCode stays empty and the cancellation insert below is skipped entirely,
                // while the history copy and both deletes still run.
                weSaibanCode = weYoyakuCancelMax;
            }

            // 予約キャンセルテーブルに追加
            if (weSaibanCode != "")
            {
                // 採番
                weSaibanCode = weSaibanCode.Substring(0, 8) + (int.Parse(weSaibanCode.Substring(8)) + 1).ToString().PadLeft(4, '0');
                // The chosen code has already been advanced by one: the prefix is kept and the
                // suffix plus one is left-padded with zeros to four digits. Example: 123456780015
                // becomes 123456780016. A suffix of 0999 becomes 1000, 8999 becomes 9000, and 9999
                // becomes 10000, five digits, because PadLeft never truncates.
                weCommand = new SqlCommand();
                // SQL文
                string weSQL = " SELECT * FROM 予約テーブル WHERE 予約コード = " + AddParameter(weCommand, YOYAKUCODE) + ";";
                // Closes the connection, dropping the reader from the cancellation-table query,
                // before the reservation row is read.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                SqlDataReader weDataReader = weCommand.ExecuteReader();
                // The SELECT targets one reservation code. If no row has it, nothing is inserted
                // and weFlg keeps its earlier value. The break below limits the body to one run.
                while (weDataReader.Read())
                {
                    // 予約キャンセルテーブルに追加
                    weCommand = new SqlCommand();
                    // Builds an insert that copies the reservation row column by column into the
                    // cancellation table. The column list and the VALUES list must stay in the
                    // same order and length, 82 entries each, so a new column has to be added in
                    // both places.
                    weSQL = " INSERT INTO";
                    weSQL = weSQL + " 予約キャンセルテーブル (";
                    weSQL = weSQL + " 予約コード,";
                    weSQL = weSQL + " 顧客コード,";
                    weSQL = weSQL + " 顧客名,";
                    weSQL = weSQL + " 予約日,";
                    weSQL = weSQL + " 予約時間,";
                    weSQL = weSQL + " 受付日,";
                    weSQL = weSQL + " 受付時間,";
                    weSQL = weSQL + " 来店時間,";
                    weSQL = weSQL + " 開始時間,";
                    weSQL = weSQL + " 終了時間,";
                    weSQL = weSQL + " 技術コード,";
                    weSQL = weSQL + " 技術者コード,";
                    weSQL = weSQL + " 受付者コード,";
                    weSQL = weSQL + " 新規区分,";
                    weSQL = weSQL + " 指名区分,";
                    weSQL = weSQL + " 予約区分,";
                    weSQL = weSQL + " 店舗コード,";
                    weSQL = weSQL + " 技術合計,";
                    weSQL = weSQL + " 商品合計,";
                    weSQL = weSQL + " マス目,";
                    weSQL = weSQL + " カナ名,";
                    weSQL = weSQL + " 電話番号,";
                    weSQL = weSQL + " 仮売上_FLG,";
                    weSQL = weSQL + " 予約時間_sub,";
                    weSQL = weSQL + " 技術コード_sub,";
                    weSQL = weSQL + " 技術者コード_sub,";
                    weSQL = weSQL + " マス目_sub,";
                    weSQL = weSQL + " 来店動機,";
                    weSQL = weSQL + " お直しFLG,";
                    weSQL = weSQL + " メモ,";
                    weSQL = weSQL + " 予約分数,";
                    weSQL = weSQL + " 椅子コード,";
                    weSQL = weSQL + " 予約分数_sub,";
                    weSQL = weSQL + " 椅子コード_sub,";
                    weSQL = weSQL + " 予約時間_sub2,";
                    weSQL = weSQL + " 技術コード_sub2,";
                    weSQL = weSQL + " 技術者コード_sub2,";
                    weSQL = weSQL + " マス目_sub2,";
                    weSQL = weSQL + " 予約分数_sub2,";
                    weSQL = weSQL + " 椅子コード_sub2,";
                    weSQL = weSQL + " 指名区分_sub,";
                    weSQL = weSQL + " 指名区分_sub2,";
                    weSQL = weSQL + " 予約時間_sub3,";
                    weSQL = weSQL + " 技術コード_sub3,";
                    weSQL = weSQL + " 技術者コード_sub3,";
                    weSQL = weSQL + " マス目_sub3,";
                    weSQL = weSQL + " 予約分数_sub3,";
                    weSQL = weSQL + " 椅子コード_sub3,";
                    weSQL = weSQL + " 指名区分_sub3,";
                    weSQL = weSQL + " 予約時間_sub4,";
                    weSQL = weSQL + " 技術コード_sub4,";
                    weSQL = weSQL + " 技術者コード_sub4,";
                    weSQL = weSQL + " マス目_sub4,";
                    weSQL = weSQL + " 予約分数_sub4,";
                    weSQL = weSQL + " 椅子コード_sub4,";
                    weSQL = weSQL + " 指名区分_sub4,";
                    weSQL = weSQL + " 予約時間_sub5,";
                    weSQL = weSQL + " 技術コード_sub5,";
                    weSQL = weSQL + " 技術者コード_sub5,";
                    weSQL = weSQL + " マス目_sub5,";
                    weSQL = weSQL + " 予約分数_sub5,";
                    weSQL = weSQL + " 椅子コード_sub5,";
                    weSQL = weSQL + " 指名区分_sub5,";
                    weSQL = weSQL + " コメント,";
                    weSQL = weSQL + " キャンセル待ちFLG,";
                    weSQL = weSQL + " 時間チェック対象,";
                    weSQL = weSQL + " 椅子コード_前,";
                    weSQL = weSQL + " 椅子コード_後,";
                    weSQL = weSQL + " 椅子コード_sub_前,";
                    weSQL = weSQL + " 椅子コード_sub_後,";
                    weSQL = weSQL + " 椅子コード_sub2_前,";
                    weSQL = weSQL + " 椅子コード_sub2_後,";
                    weSQL = weSQL + " 椅子コード_sub3_前,";
                    weSQL = weSQL + " 椅子コード_sub3_後,";
                    weSQL = weSQL + " 椅子コード_sub4_前,";
                    weSQL = weSQL + " 椅子コード_sub4_後,";
                    weSQL = weSQL + " 椅子コード_sub5_前,";
                    weSQL = weSQL + " 椅子コード_sub5_後,";
                    weSQL = weSQL + " WEB予約表示日時,";
                    weSQL = weSQL + " asmobi会員登録FLG,";
                    weSQL = weSQL + " キャンセル日,";
                    weSQL = weSQL + " キャンセル時間";
                    weSQL = weSQL + " )";
                    weSQL = weSQL + " VALUES";
                    weSQL = weSQL + " (";
                    // The new cancellation code replaces the reservation's own code. Every other
                    // value comes from the current reader row, which is still open here.
                    weSQL = weSQL + " " + AddParameter(weCommand, weSaibanCode) + ",";
                    // Each reader value is fetched here, while the reader is open, and stored in a
                    // parameter. The connection, and with it the reader, is closed only after the
                    // whole VALUES list is built. NULL columns arrive as DBNull and stay NULL.
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["顧客コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["顧客名"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["来店時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["開始時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["終了時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付者コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["新規区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["店舗コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術合計"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["商品合計"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["カナ名"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["電話番号"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["仮売上_FLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["来店動機"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["お直しFLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["メモ"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["コメント"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["キャンセル待ちFLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["時間チェック対象"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["WEB予約表示日時"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["asmobi会員登録FLG"]) + ",";
                    // Cancellation date: today's date with a zero time of day, as text. In a
                    // custom format string, '/' and ':' are replaced by the current culture's
                    // separators, so the exact text depends on culture settings.
                    weSQL = weSQL + " " + AddParameter(weCommand, System.DateTime.Now.ToString("yyyy/MM/dd 00:00:00.000")) + ",";
                    // Cancellation time: the current time of day, placed on a fixed base day
                    // written literally in the format, as text. Digits in a custom format string
                    // are copied as they stand.
                    weSQL = weSQL + " " + AddParameter(weCommand, System.DateTime.Now.ToString("1900/01/01 HH:mm:ss.000"));
                    weSQL = weSQL + ")";
                    // Closing drops the SELECT reader, which must happen before another command
                    // can run on this connection. The reader's values were all read into the
                    // parameters above.
                    m_sqlConnection.Close();

                    // --------------DB接続--------------
                    m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                    m_sqlConnection.Open();
                    // --------------DB接続--------------

                    weCommand.Connection = m_sqlConnection;
                    weCommand.CommandText = weSQL;
                    // weFlg receives the rows affected by the insert.
                    weFlg = weCommand.ExecuteNonQuery();
                    // Leaves the loop at once, because the reader was closed with the connection
                    // and must not be read again.
                    break;
                }
            }

            // 予約更新履歴新規採番を決定
            {
                // SQL文
                string weSQL = " SELECT MAX(更新予約コード) AS 更新予約コード FROM 予約更新履歴テーブル WHERE 更新予約コード LIKE '" + System.DateTime.Now.ToString("yyyyMMdd") + "%'";

                // This query has no parameters. Today's date goes straight into the LIKE text in
                // yyyyMMdd form, which contains only digits.
                weCommand = new SqlCommand();
                // Closing here also releases the earlier reader if the cancellation branch was
                // skipped and the first two readers are still attached.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                SqlDataReader weDataReader = weCommand.ExecuteReader();
                while (weDataReader.Read())
                {
                    // MAX returns NULL when no history code starts with today's date.
                    if (weDataReader["更新予約コード"] is System.DBNull)
                    {
                        weNo = "";
                    }
                    else
                    {
                        // The counter after the 8 date characters is incremented and padded to
                        // four digits. Example: a maximum ending in 0007 gives today's date
                        // followed by 0008, while one ending in 9999 gives a five-digit counter.
                        weNo = System.DateTime.Now.ToString("yyyyMMdd") + (int.Parse(((string)weDataReader["更新予約コード"]).Substring(8)) + 1).ToString().PadLeft(4, '0');
                    }
                    break;
                }
                // weNo is still empty only if the maximum was NULL.
                if (weNo == "")
                {
                    // First history entry of the day: today's date followed by 0001. In the format
                    // string these four digits are literal characters.
                    weNo = System.DateTime.Now.ToString("yyyyMMdd0001");
                }
            }

            // 更新テーブルに追加
            {
                // Re-reads the reservation row. The row read for the cancellation copy was dropped
                // when the connection closed, and that copy only happens when a cancellation code
                // was found.
                weCommand = new SqlCommand();
                // SQL文
                string weSQL = " SELECT * FROM 予約テーブル WHERE 予約コード = " + AddParameter(weCommand, YOYAKUCODE) + ";";
                // Closes the connection again, dropping the history-number reader and allowing
                // ConnectionString to be reassigned.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                SqlDataReader weDataReader = weCommand.ExecuteReader();
                // No matching row means no history entry is written; the deletes below still run.
                while (weDataReader.Read())
                {
                    // 更新テーブルに追加
                    weCommand = new SqlCommand();
                    // Copies the reservation into the update history table. This list has 136
                    // columns, more than the cancellation copy: it adds 性別, 紹介者, the 誕生 parts, the
                    // 枠 and 男女指名 groups, the _sub6 to _sub9 groups and the 予約施術 columns, and ends
                    // with 更新区分. The VALUES list must match it one for one.
                    weSQL = " INSERT INTO";
                    weSQL = weSQL + " 予約更新履歴テーブル (";
                    weSQL = weSQL + " 更新予約コード,";
                    weSQL = weSQL + " 予約コード,";
                    weSQL = weSQL + " 顧客コード,";
                    weSQL = weSQL + " 顧客名,";
                    weSQL = weSQL + " 予約日,";
                    weSQL = weSQL + " 予約時間,";
                    weSQL = weSQL + " 受付日,";
                    weSQL = weSQL + " 受付時間,";
                    weSQL = weSQL + " 来店時間,";
                    weSQL = weSQL + " 開始時間,";
                    weSQL = weSQL + " 終了時間,";
                    weSQL = weSQL + " 技術コード,";
                    weSQL = weSQL + " 技術者コード,";
                    weSQL = weSQL + " 受付者コード,";
                    weSQL = weSQL + " 新規区分,";
                    weSQL = weSQL + " 指名区分,";
                    weSQL = weSQL + " 予約区分,";
                    weSQL = weSQL + " 店舗コード,";
                    weSQL = weSQL + " 技術合計,";
                    weSQL = weSQL + " 商品合計,";
                    weSQL = weSQL + " マス目,";
                    weSQL = weSQL + " カナ名,";
                    weSQL = weSQL + " 電話番号,";
                    weSQL = weSQL + " 仮売上_FLG,";
                    weSQL = weSQL + " 予約時間_sub,";
                    weSQL = weSQL + " 技術コード_sub,";
                    weSQL = weSQL + " 技術者コード_sub,";
                    weSQL = weSQL + " マス目_sub,";
                    weSQL = weSQL + " 来店動機,";
                    weSQL = weSQL + " お直しFLG,";
                    weSQL = weSQL + " メモ,";
                    weSQL = weSQL + " 予約分数,";
                    weSQL = weSQL + " 椅子コード,";
                    weSQL = weSQL + " 予約分数_sub,";
                    weSQL = weSQL + " 椅子コード_sub,";
                    weSQL = weSQL + " 予約時間_sub2,";
                    weSQL = weSQL + " 技術コード_sub2,";
                    weSQL = weSQL + " 技術者コード_sub2,";
                    weSQL = weSQL + " マス目_sub2,";
                    weSQL = weSQL + " 予約分数_sub2,";
                    weSQL = weSQL + " 椅子コード_sub2,";
                    weSQL = weSQL + " 指名区分_sub,";
                    weSQL = weSQL + " 指名区分_sub2,";
                    weSQL = weSQL + " 予約時間_sub3,";
                    weSQL = weSQL + " 技術コード_sub3,";
                    weSQL = weSQL + " 技術者コード_sub3,";
                    weSQL = weSQL + " マス目_sub3,";
                    weSQL = weSQL + " 予約分数_sub3,";
                    weSQL = weSQL + " 椅子コード_sub3,";
                    weSQL = weSQL + " 指名区分_sub3,";
                    weSQL = weSQL + " 予約時間_sub4,";
                    weSQL = weSQL + " 技術コード_sub4,";
                    weSQL = weSQL + " 技術者コード_sub4,";
                    weSQL = weSQL + " マス目_sub4,";
                    weSQL = weSQL + " 予約分数_sub4,";
                    weSQL = weSQL + " 椅子コード_sub4,";
                    weSQL = weSQL + " 指名区分_sub4,";
                    weSQL = weSQL + " 予約時間_sub5,";
                    weSQL = weSQL + " 技術コード_sub5,";
                    weSQL = weSQL + " 技術者コード_sub5,";
                    weSQL = weSQL + " マス目_sub5,";
                    weSQL = weSQL + " 予約分数_sub5,";
                    weSQL = weSQL + " 椅子コード_sub5,";
                    weSQL = weSQL + " 指名区分_sub5,";
                    weSQL = weSQL + " コメント,";
                    weSQL = weSQL + " キャンセル待ちFLG,";
                    weSQL = weSQL + " 時間チェック対象,";
                    weSQL = weSQL + " 椅子コード_前,";
                    weSQL = weSQL + " 椅子コード_後,";
                    weSQL = weSQL + " 椅子コード_sub_前,";
                    weSQL = weSQL + " 椅子コード_sub_後,";
                    weSQL = weSQL + " 椅子コード_sub2_前,";
                    weSQL = weSQL + " 椅子コード_sub2_後,";
                    weSQL = weSQL + " 椅子コード_sub3_前,";
                    weSQL = weSQL + " 椅子コード_sub3_後,";
                    weSQL = weSQL + " 椅子コード_sub4_前,";
                    weSQL = weSQL + " 椅子コード_sub4_後,";
                    weSQL = weSQL + " 椅子コード_sub5_前,";
                    weSQL = weSQL + " 椅子コード_sub5_後,";
                    weSQL = weSQL + " 性別,";
                    weSQL = weSQL + " asmobi会員登録FLG,";
                    weSQL = weSQL + " 紹介者コード,";
                    weSQL = weSQL + " 紹介者,";
                    weSQL = weSQL + " 誕生年,";
                    weSQL = weSQL + " 誕生月,";
                    weSQL = weSQL + " 誕生日,";
                    weSQL = weSQL + " WEB送信日,";
                    weSQL = weSQL + " 枠,";
                    weSQL = weSQL + " 枠1,";
                    weSQL = weSQL + " 枠2,";
                    weSQL = weSQL + " 枠3,";
                    weSQL = weSQL + " 枠4,";
                    weSQL = weSQL + " 枠5,";
                    weSQL = weSQL + " 男女指名,";
                    weSQL = weSQL + " 男女指名1,";
                    weSQL = weSQL + " 男女指名2,";
                    weSQL = weSQL + " 男女指名3,";
                    weSQL = weSQL + " 男女指名4,";
                    weSQL = weSQL + " 男女指名5,";
                    weSQL = weSQL + " レッスンコード,";
                    weSQL = weSQL + " 予約時間_sub6,";
                    weSQL = weSQL + " 技術コード_sub6,";
                    weSQL = weSQL + " 技術者コード_sub6,";
                    weSQL = weSQL + " マス目_sub6,";
                    weSQL = weSQL + " 予約分数_sub6,";
                    weSQL = weSQL + " 椅子コード_sub6,";
                    weSQL = weSQL + " 指名区分_sub6,";
                    weSQL = weSQL + " 予約時間_sub7,";
                    weSQL = weSQL + " 技術コード_sub7,";
                    weSQL = weSQL + " 技術者コード_sub7,";
                    weSQL = weSQL + " マス目_sub7,";
                    weSQL = weSQL + " 予約分数_sub7,";
                    weSQL = weSQL + " 椅子コード_sub7,";
                    weSQL = weSQL + " 指名区分_sub7,";
                    weSQL = weSQL + " 予約時間_sub8,";
                    weSQL = weSQL + " 技術コード_sub8,";
                    weSQL = weSQL + " 技術者コード_sub8,";
                    weSQL = weSQL + " マス目_sub8,";
                    weSQL = weSQL + " 予約分数_sub8,";
                    weSQL = weSQL + " 椅子コード_sub8,";
                    weSQL = weSQL + " 指名区分_sub8,";
                    weSQL = weSQL + " 予約時間_sub9,";
                    weSQL = weSQL + " 技術コード_sub9,";
                    weSQL = weSQL + " 技術者コード_sub9,";
                    weSQL = weSQL + " マス目_sub9,";
                    weSQL = weSQL + " 予約分数_sub9,";
                    weSQL = weSQL + " 椅子コード_sub9,";
                    weSQL = weSQL + " 指名区分_sub9,";
                    weSQL = weSQL + " 予約施術,";
                    weSQL = weSQL + " 予約施術1,";
                    weSQL = weSQL + " 予約施術2,";
                    weSQL = weSQL + " 予約施術3,";
                    weSQL = weSQL + " 予約施術4,";
                    weSQL = weSQL + " 予約施術5,";
                    weSQL = weSQL + " 予約連番,";
                    weSQL = weSQL + " 更新区分";
                    weSQL = weSQL + " )";
                    weSQL = weSQL + " VALUES";
                    weSQL = weSQL + " (";
                    // weNo, computed above, is the history key, and the reservation's own code is
                    // kept in 予約コード.
                    weSQL = weSQL + " " + AddParameter(weCommand, weNo) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["顧客コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["顧客名"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["来店時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["開始時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["終了時間"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["受付者コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["新規区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約区分"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["店舗コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術合計"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["商品合計"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["カナ名"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["電話番号"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["仮売上_FLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["来店動機"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["お直しFLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["メモ"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["コメント"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["キャンセル待ちFLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["時間チェック対象"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub2_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub3_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub4_後"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5_前"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub5_後"]) + ",";
                    // From here on, the values fill the columns that only the history table
                    // receives. The SELECT * row must provide each of them, or the reader indexer
                    // throws IndexOutOfRangeException.
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["性別"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["asmobi会員登録FLG"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["紹介者コード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["紹介者"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["誕生年"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["誕生月"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["誕生日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["WEB送信日"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠1"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["枠5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名1"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["男女指名5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["レッスンコード"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub6"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub7"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub8"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約時間_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術コード_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["技術者コード_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["マス目_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約分数_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["椅子コード_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["指名区分_sub9"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術1"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術2"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術3"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術4"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約施術5"]) + ",";
                    weSQL = weSQL + " " + AddParameter(weCommand, weDataReader["予約連番"]) + ",";
                    // 更新区分 is always '2' here. It is written into the SQL text as a literal rather
                    // than passed as a parameter.
                    weSQL = weSQL + " '2'";
                    weSQL = weSQL + " )";
                    // Closing drops the reader after all its values were taken into parameters, so
                    // the insert can run on a fresh connection.
                    m_sqlConnection.Close();

                    // --------------DB接続--------------
                    m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                    m_sqlConnection.Open();
                    // --------------DB接続--------------

                    weCommand.Connection = m_sqlConnection;
                    weCommand.CommandText = weSQL;
                    // Overwrites weFlg with the history insert's row count.
                    weFlg = weCommand.ExecuteNonQuery();
                    // Leaves the loop before the closed reader could be read again.
                    break;
                }
            }

            // 予約削除
            {
                // The deletes run only after both copies, because each copy re-reads the
                // reservation row. Deleting first would leave nothing to copy.
                weCommand = new SqlCommand();
                // SQL文
                string weSQL = " DELETE FROM 予約テーブル WHERE 予約コード = " + AddParameter(weCommand, YOYAKUCODE) + ";";
                // Closes the connection so that ConnectionString can be reassigned and reopened
                // for the delete.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                // Rows removed from the reservation table. This value is overwritten by the next
                // delete.
                weFlg = weCommand.ExecuteNonQuery();
            }

            // 予約施術削除
            {
                // Removes every 予約施術 row for the same code. There may be none, one or several.
                weCommand = new SqlCommand();
                // SQL文
                string weSQL = " DELETE FROM 予約施術 WHERE 予約コード = " + AddParameter(weCommand, YOYAKUCODE) + ";";
                // Same close-and-reopen sequence as the steps above, needed before
                // ConnectionString is reassigned.
                m_sqlConnection.Close();

                // --------------DB接続--------------
                m_sqlConnection.ConnectionString = m_ConnectStringSQL;
                m_sqlConnection.Open();
                // --------------DB接続--------------

                weCommand.Connection = m_sqlConnection;
                weCommand.CommandText = weSQL;
                // This count becomes the method's return value.
                weFlg = weCommand.ExecuteNonQuery();
            }
            // The final close is reached only when no statement above threw.
            m_sqlConnection.Close();

            // Returns the treatment-row count from the last delete, not whether the reservation
            // itself existed.
            return weFlg;
        }
    }
}
