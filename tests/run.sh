#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono, with the SQL Server stand-in
# (stubs/mssql) started for them and stopped afterwards when this script started it.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
started=0
if ! (exec 3<>/dev/tcp/127.0.0.1/"${MSSQL_STANDIN_PORT:-14330}") 2>/dev/null; then
  bash stubs/mssql/start.sh
  started=1
fi
trap '[ $started = 0 ] || bash stubs/mssql/stop.sh' EXIT
export MONO_IOMAP=all
dotnet test tests/SolviTec.Tests
