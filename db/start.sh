#!/usr/bin/env bash
# Starts what the library's tests and example run against: PostgreSQL with db/schema.sql loaded
# afresh, and the SQL Server stand-in (stubs/SqlServerStandIn) on 127.0.0.1 in front of it.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
port=${SQLSERVER_PORT:-1433}
standin=$root/stubs/SqlServerStandIn

if ! command -v pg_lsclusters >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
read -r version cluster _ status _ < <(pg_lsclusters -h | head -n 1)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- "$@"; }
if ! as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'zenralix'" | grep -q 1; then
    as_postgres psql -qc "CREATE ROLE zenralix LOGIN PASSWORD 'zenralix'"
fi

pkill -f SqlServerStandIn.dll && sleep 1 || true
as_postgres dropdb --if-exists schedulingframework
as_postgres createdb -O zenralix schedulingframework
PGPASSWORD=zenralix psql -h 127.0.0.1 -U zenralix -d schedulingframework -q -v ON_ERROR_STOP=1 -f "$root/db/schema.sql"

dotnet build "$standin" -nologo -v q -o "$standin/bin/out"
nohup dotnet "$standin/bin/out/SqlServerStandIn.dll" "$port" \
    "Host=127.0.0.1;Username=zenralix;Password=zenralix;Database=schedulingframework" > "$standin/bin/standin.log" 2>&1 &
for _ in $(seq 1 100); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0
    sleep 0.2
done
echo "the SQL Server stand-in did not start; see $standin/bin/standin.log" >&2
exit 1
