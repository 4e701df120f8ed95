// SQL Server のスタンドイン: T-SQL に SQL Server での意味を与える部分。
// 関数・演算子・暗黙の型変換はカタログ作成時に Setup で作り、文は Translate で書き換える。
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class TSql
{
    public const string Setup = @"
CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE FUNCTION datediff_n(timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE
    AS 'SELECT ((extract(epoch FROM date_trunc(''minute'', $2)) - extract(epoch FROM date_trunc(''minute'', $1))) / 60)::int';
-- 文字列の + は連結、datetime + datetime は 1900-01-01 からの経過分を足す、datetime + int は日数を足す
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);
CREATE FUNCTION tsql_add(timestamp, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + ($2 - timestamp ''1900-01-01'')';
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = timestamp, FUNCTION = tsql_add);
CREATE FUNCTION tsql_add_days(timestamp, int) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * interval ''1 day''';
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = int, FUNCTION = tsql_add_days);
-- 文字列から int・datetime への暗黙の変換('' は 0 と 1900-01-01 00:00:00)
CREATE FUNCTION tsql_int(text) RETURNS int LANGUAGE sql IMMUTABLE
    AS 'SELECT CASE WHEN trim($1) = '''' THEN 0 ELSE int4in(textout(trim($1))) END';
CREATE CAST (text AS int) WITH FUNCTION tsql_int(text) AS IMPLICIT;
CREATE FUNCTION tsql_datetime(text) RETURNS timestamp LANGUAGE sql STABLE
    AS 'SELECT CASE WHEN trim($1) = '''' THEN timestamp ''1900-01-01'' ELSE timestamp_in(textout($1), 0, -1) END';
CREATE CAST (text AS timestamp) WITH FUNCTION tsql_datetime(text) AS IMPLICIT;
";

    /// <summary>
    /// Statements are rewritten by regular expressions only. Matches inside string literals or
    /// comments are changed too, while COUNT with nested parentheses or CONVERT with other styles
    /// passes through unchanged; SQL Server parses the statement instead.
    /// </summary>
    public static string Translate(string sql)
    {
        // CONVERT(CHAR(n) | NVARCHAR, datetime, 112 | 114)
        sql = Regex.Replace(sql, @"CONVERT\(\s*(?:CHAR\((\d+)\)|NVARCHAR)\s*,(.+?),\s*(112|114)\s*\)",
            m => "left(to_char(" + m.Groups[2].Value + ", '" + (m.Groups[3].Value == "112" ? "YYYYMMDD" : "HH24:MI:SS:MS") + "'), "
                + (m.Groups[1].Success ? m.Groups[1].Value : "30") + ")", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"DATEDIFF\(\s*n\s*,", "datediff_n(", RegexOptions.IgnoreCase);
        // COUNT は int
        sql = Regex.Replace(sql, @"\bCOUNT\(([^()]*)\)", "CAST(COUNT($1) AS int)", RegexOptions.IgnoreCase);
        // DDL の型
        sql = Regex.Replace(sql, @"\bnvarchar\b", "varchar", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bdatetime\b", "timestamp", RegexOptions.IgnoreCase);
    }
}
