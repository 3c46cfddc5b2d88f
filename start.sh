#!/usr/bin/env bash
# Starts the program (see README): PostgreSQL and the SQL Server stand-in with the seed company
# from stubs/, then the management window under Mono (under xvfb-run when there is no display).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash stubs/SqlServer/start.sh
dotnet build Server.csproj -nologo -v q
if [ -n "${DISPLAY:-}" ]; then
  mono bin/Debug/net48/Server.exe "$@"
else
  xvfb-run -a mono bin/Debug/net48/Server.exe "$@"
fi
