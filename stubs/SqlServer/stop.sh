#!/usr/bin/env bash
# Stand-in for SQL Server used for tries and tests: stops the stand-in that start.sh started
# (PostgreSQL keeps running).
set -u
state=${SQLSTANDIN_STATE:-/tmp/sqlstandin}
if [ -f "$state/pid" ]; then
  kill "$(cat "$state/pid")" 2>/dev/null || true
  rm -f "$state/pid"
fi
