#!/usr/bin/env bash
# Builds everything and runs the tests (see README), with the SQL Server stand-in from stubs/.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
pg_ctlcluster 15 main status >/dev/null 2>&1 && pg_was_up=1 || pg_was_up=0
bash stubs/SqlServer/start.sh
trap 'bash stubs/SqlServer/stop.sh; [ $pg_was_up = 1 ] || pg_ctlcluster 15 main stop' EXIT
xvfb-run -a dotnet test tests/Server.Tests
