/*
 * Test helper that every test class shares: it runs raw T-SQL on a named catalog and returns the
 * rows as object arrays. The static constructor seeds the shop's 管理テーブル row, the Ninsho mapping of
 * T001 to the web catalog, and the web masters for staff, techniques and categories. It runs once
 * per test run, before the first member is used. Each Query call opens its own connection from the
 * configured connection string with the catalog replaced.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonSQLDramevel.Tests
{
    /// <summary>
    /// テストの行を T-SQL で入れて読む。店舗 T001 と WEB 予約のマスタは最初に一度だけ入れる。
    /// </summary>
    static class TestDb
    {
        public const string Shop = "Dramevel";
        /// <summary>
        /// Holds T_DB管理, where CommonSQL_WEB looks up the catalog that T001 uses.
        /// </summary>
        public const string Ninsho = "DramevelNinsho";
        public const string Web = "DramevelWeb";

        static TestDb()
        {
            // The seed rows are inserted without deleting first, so they are added again on every
            // run.
            Query(Shop, "INSERT INTO 管理テーブル (会員番号, 新消費税率, ポイント区分) VALUES ('T001', 0.08, '2')");
            Query(Ninsho, "INSERT INTO T_サーバ管理 (サーバID, サーバ名) VALUES ('9', '127.0.0.1');"
                + " INSERT INTO T_DB管理 (店舗コード, サーバID, DB名) VALUES ('T001', '9', 'DramevelWeb')");
            // 1101 to 1104 share the same difficulty-and-category setup the lesson tests rely on.
            // 1103 has no 難易度, 1104 is the only one with レッスンFLG 1, and 1201 maps to category 03.
            Query(Web, "INSERT INTO 従業者マスタ (店舗コード, 社員番号, 従業者名, WEB予約呼名) VALUES ('T001', 'E01', '鈴木 一郎', 'スズキ先生'), ('T001', 'E02', '高橋 美咲', NULL), ('T001', 'E03', '田中 健', NULL);"
                + " INSERT INTO 予約技術商品マスタ (店舗コード, 技術商品コード, 技術商品名, 難易度, レッスンFLG) VALUES"
                + " ('T001', '1101', 'ヨガ入門', 1, 0), ('T001', '1102', 'ピラティス', 2, 0), ('T001', '1103', 'ストレッチ', NULL, 0), ('T001', '1104', '個人指導', 3, 1), ('T001', '1201', '物販', 5, 0);"
                + " INSERT INTO WEB予約区分マスタ (コード, コード名) VALUES ('01', 'ヨガ'), ('02', 'ピラティス'), ('03', 'その他');"
                + " INSERT INTO 予約技術商品WEB予約区分マスタ (店舗コード, 技術商品コード, WEB予約区分コード) VALUES"
                + " ('T001', '1101', '01'), ('T001', '1102', '02'), ('T001', '1103', '01'), ('T001', '1104', '03'), ('T001', '1201', '03')");
        }

        /// <summary>
        /// カタログで SQL を実行し、行を返す(パラメータは @p0, @p1, ...)
        /// </summary>
        public static List<object[]> Query(string catalog, string sql, params object[] values)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DramevelSQLConnectionString"].ConnectionString);
            // Only the catalog changes; server and credentials stay as configured.
            builder.InitialCatalog = catalog;
            List<object[]> rows = new List<object[]>();
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // A null value is sent as DBNull.Value, because ADO.NET treats a parameter
                    // with a null Value as not supplied.
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                connection.Open();
                // ExecuteReader also runs INSERT, UPDATE and DELETE batches; they return no rows,
                // so the list comes back empty.
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        // GetValues copies the whole row, keeping NULLs as DBNull.Value.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// WEB の予約テーブルに予約を入れる(予約コードは予約日 + 番号)
        /// </summary>
        public static string AddWebReservation(string number, string customerCode, DateTime date, string technique, object visited = null)
        {
            // For example, number "0101" on 2 May 2025 gives "202505020101".
            string code = date.ToString("yyyyMMdd") + number;
            // 予約時間 is the time of day on the 1900-01-01 base date. visited defaults to null, which
            // Query sends as NULL, leaving the reservation unvisited.
            Query(Web, "INSERT INTO 予約テーブル (店舗コード, 予約コード, 顧客コード, 予約日, 予約時間, 予約分数, 技術コード, 技術者コード, 来店時間)"
                + " VALUES ('T001', @p0, @p1, @p2, @p3, 60, @p4, 'E01', @p5)",
                code, customerCode, date.Date, new DateTime(1900, 1, 1) + date.TimeOfDay, technique, visited);
            return code;
        }
    }
}
