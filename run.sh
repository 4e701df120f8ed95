#!/usr/bin/env bash
# CommonSQLDramevel の開発用スクリプト
#   ./run.sh test                 テストを実行する
#   ./run.sh example [顧客コード]  例を実行する
# 足りないもの(mono-complete, postgresql)を入れ、PostgreSQL と SQL Server のスタンドインを起動し、終わったら止める。
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-}
shift || true
if [ "$mode" != test ] && [ "$mode" != example ]; then
    echo "usage: $0 test | example [customer code]" >&2
    exit 2
fi

if ! command -v mono >/dev/null || ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete postgresql >/dev/null
fi
pg_bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

work=$(mktemp -d)
chmod 755 "$work"
as_postgres=()
if [ "$(id -u)" = 0 ]; then
    chown postgres "$work"
    as_postgres=(runuser -u postgres --)
fi
standin=
cleanup() {
    [ -z "$standin" ] || kill "$standin" 2>/dev/null || true
    "${as_postgres[@]}" "$pg_bin/pg_ctl" -D "$work/data" -m fast stop >/dev/null 2>&1 || true
    rm -rf "$work"
}
trap cleanup EXIT

# PostgreSQL(ソケットのみ)
"${as_postgres[@]}" "$pg_bin/initdb" -D "$work/data" -A trust -U postgres -E UTF8 --locale=C >/dev/null
"${as_postgres[@]}" "$pg_bin/pg_ctl" -D "$work/data" -o "-k $work -p 5433 -c listen_addresses=''" -l "$work/postgres.log" -w start >/dev/null

# SQL Server のスタンドイン: カタログを作ってスキーマ(例ではサンプルデータも)を流す
catalogs=()
for catalog in Dramevel DramevelNinsho DramevelWeb; do
    scripts=db/$catalog.sql
    [ "$mode" = example ] && scripts=$scripts,example/$catalog.sql
    catalogs+=("$catalog=$scripts")
done
build() {
    dotnet build "$@" -nologo -v q >"$work/build.log" 2>&1 || { cat "$work/build.log" >&2; return 1; }
}
build stubs/SqlServer -c Release -o "$work/standin"
dotnet "$work/standin/SqlServer.dll" "Host=$work;Port=5433;Username=postgres" "${catalogs[@]}" >"$work/standin.log" 2>&1 &
standin=$!
until grep -q listening "$work/standin.log"; do
    if ! kill -0 "$standin" 2>/dev/null; then
        cat "$work/standin.log" >&2
        exit 1
    fi
    sleep 0.5
done

if [ "$mode" = test ]; then
    dotnet test tests/CommonSQLDramevel.Tests -nologo
else
    build example
    mono example/bin/Debug/net48/Example.exe "$@"
fi
