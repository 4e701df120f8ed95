/*
 * Produces SQL Server connection strings in two ways: by reading a named entry from the
 * application configuration and appending login keys, or by building one from a server and
 * database argument. The methods share no state and can be called in any order.
 */
using System.Data.SqlClient;

namespace CommonDB
{
    class CommonDBConnection
    {

        /// <summary>
        /// 接続文字列取得日カレント
        /// </summary>
        /// <returns></returns>
        public string GetDramevelSQLConnectionString()
        {
            // A missing configuration entry makes the indexer return null, so reading
            // ConnectionString throws here.
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DramevelSQLConnectionString"].ConnectionString;
            // The leading semicolon starts a new key even when the configured string has no
            // trailing separator.
            connectionString += ";Password=<PASSWORD>;";
            return connectionString;
        }

        /// <summary>
        /// 接続文字列取得WEB関連 ログイン用
        /// </summary>
        /// <returns></returns>
        public string GetDramevelSQLConnectionStringWEB_Ninsho()
        {
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DramevelSQLConnectionStringWEB_Ninsho"].ConnectionString;
            connectionString += ";User ID=NinsyoID;Password=<PASSWORD>;";
            return connectionString;
        }

        /// <summary>
        /// 接続文字列取得WEB関連 引数で動的に変更したい場合
        /// </summary>
        /// <returns></returns>
        public string GetDramevelSQLConnectionStringWEB(string strServer, string strDB)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // Null arguments become empty strings, because the builder's properties reject null.
            builder.DataSource = strServer ?? "";
            builder.InitialCatalog = strDB ?? "";
            // The timeout is in seconds.
            builder.ConnectTimeout = 10;
            builder.UserID = "TenpoLoginID";
            builder.Password = "<PASSWORD>";
            return builder.ConnectionString + ";";
        }

    }
}
