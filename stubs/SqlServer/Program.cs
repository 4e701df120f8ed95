// SQL Server のスタンドイン(本物の Microsoft SQL Server ではない)。
// この環境では SQL Server が手に入らないため、CommonSQLDramevel が System.Data.SqlClient で送る
// TDS を 127.0.0.1 で受け、各文を PostgreSQL(Npgsql)で実行して SQL Server の型で返す。
//
// 起動: SqlServer <Npgsql 接続文字列> [カタログ=スクリプト.sql[,スクリプト.sql...]] ...
//   カタログごとに PostgreSQL のデータベースを作り直し、T-SQL スクリプトを流し込んでから待ち受ける。
//   ポートは 1433、環境変数 TDS_PORT があればその値。
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        string admin = args[0];
        foreach (string arg in args.Skip(1))
        {
            string[] parts = arg.Split('=', 2);
            CreateCatalog(admin, parts[0], parts.Length > 1 ? parts[1].Split(',') : new string[0]);
        }

        int port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433");
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TdsSession session = new TdsSession(listener.AcceptTcpClient(), admin);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }

    // カタログ作成(DBA がサーバに行う作業)
    static void CreateCatalog(string admin, string catalog, string[] scripts)
    {
        using (NpgsqlConnection connection = new NpgsqlConnection(admin))
        {
            connection.Open();
            // Each start drops every named catalog and rebuilds it from its scripts, so data from
            // an earlier run is lost; SQL Server itself keeps its databases across restarts.
            Execute(connection, "DROP DATABASE IF EXISTS \"" + catalog + "\" WITH (FORCE)");
            Execute(connection, "CREATE DATABASE \"" + catalog + "\"");
            Execute(connection, "ALTER DATABASE \"" + catalog + "\" SET datestyle = 'ISO, MDY'");
        }
        NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(admin) { Database = catalog };
        using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
        {
            connection.Open();
            Execute(connection, TSql.Setup);
            foreach (string script in scripts)
            {
                Execute(connection, TSql.Translate(File.ReadAllText(script)));
            }
        }
    }

    static void Execute(NpgsqlConnection connection, string sql)
    {
        using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
        {
            command.ExecuteNonQuery();
        }
    }
}
