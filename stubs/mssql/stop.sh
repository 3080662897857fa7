#!/usr/bin/env bash
# Stand-in for Microsoft SQL Server (see README.md): stops the TDS listener and PostgreSQL that
# start.sh started.
dir=${MSSQL_STANDIN_DIR:-/tmp/selvaro-standin}
[ -f "$dir/tds.pid" ] && kill "$(cat "$dir/tds.pid")" 2>/dev/null && rm -f "$dir/tds.pid"
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
[ -d "$dir/data" ] && su postgres -s /bin/bash -c "$pgbin/pg_ctl -D '$dir/data' -m fast stop" >/dev/null 2>&1
exit 0
