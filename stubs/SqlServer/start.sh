#!/usr/bin/env bash
# Stand-in for SQL Server used for tries and tests: starts PostgreSQL 15 (cluster "15 main"), lets
# the stand-in in as postgres over 127.0.0.1, builds the stand-in and starts it in the background.
# Idempotent. Settings (environment): SQLSTANDIN_PORT (14330), SQLSTANDIN_COMPANY (FIRMA_TEST),
# SQLSTANDIN_LOGIN (sa), SQLSTANDIN_PASSWORD (Haslo123!), SQLSTANDIN_DATESTYLE (ISO,MDY),
# SQLSTANDIN_PGPORT (5432), SQLSTANDIN_PGPASSWORD (standin), SQLSTANDIN_STATE (/tmp/sqlstandin).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${SQLSTANDIN_PORT:-14330}
state=${SQLSTANDIN_STATE:-/tmp/sqlstandin}
pgport=${SQLSTANDIN_PGPORT:-5432}
pgpassword=${SQLSTANDIN_PGPASSWORD:-standin}
mkdir -p "$state"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if [ -f "$state/pid" ] && kill -0 "$(cat "$state/pid")" 2>/dev/null && listening "$port"; then
  echo "SQL Server stand-in already running on 127.0.0.1:$port (pid $(cat "$state/pid"))"
  exit 0
fi

pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
for _ in $(seq 1 30); do listening "$pgport" && break; sleep 1; done
(cd / && runuser -u postgres -- psql -p "$pgport" -qXc "ALTER ROLE postgres PASSWORD '$pgpassword'")

dotnet build -c Release -v q -nologo "$here/SqlServerStandIn.csproj" >"$state/build.log" 2>&1 || { cat "$state/build.log"; exit 1; }
nohup dotnet "$here/bin/Release/net10.0/SqlServerStandIn.dll" --port "$port" \
  --company "${SQLSTANDIN_COMPANY:-FIRMA_TEST}" --login "${SQLSTANDIN_LOGIN:-sa}" --password "${SQLSTANDIN_PASSWORD:-Haslo123!}" \
  --datestyle "${SQLSTANDIN_DATESTYLE:-ISO,MDY}" \
  --postgres "Host=127.0.0.1;Port=$pgport;Username=postgres;Password=$pgpassword" >"$state/standin.log" 2>&1 &
echo $! >"$state/pid"
for _ in $(seq 1 120); do
  if listening "$port"; then echo "SQL Server stand-in on 127.0.0.1:$port (log $state/standin.log)"; exit 0; fi
  kill -0 "$(cat "$state/pid")" 2>/dev/null || break
  sleep 1
done
cat "$state/standin.log"
echo "SQL Server stand-in did not start" >&2
exit 1
