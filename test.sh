#!/usr/bin/env bash
# Builds everything and runs the tests (see README).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet test tests/Server.Tests
