#!/usr/bin/env bash
# Starts the example program against the SQL Server stand-in, which it starts when it is not
# running (and leaves running).
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
bash stubs/mssql/start.sh
dotnet build -v q -nologo example/Example.csproj >/dev/null
mono example/bin/Debug/net48/Example.exe
