#!/usr/bin/env bash
# Stand-in for Microsoft SQL Server (see README.md): starts a PostgreSQL cluster of its own with a
# fresh SELVARO database (types, schema, procedures, seed) and the TDS listener on 127.0.0.1.
# Does nothing when the listener already answers. Installs what a fresh machine lacks.
# Settings: MSSQL_STANDIN_PORT (listener, 14330), MSSQL_STANDIN_PGPORT (PostgreSQL, 55432),
# MSSQL_STANDIN_DIR (its state, /tmp/selvaro-standin).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${MSSQL_STANDIN_DIR:-/tmp/selvaro-standin}
port=${MSSQL_STANDIN_PORT:-14330}
pgport=${MSSQL_STANDIN_PGPORT:-55432}
db=SELVARO user=selvaro pass=selvaro

if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then echo "stand-in already answers on 127.0.0.1:$port"; exit 0; fi

need=()
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || need+=(postgresql)
/usr/bin/python3 -c 'import psycopg2' 2>/dev/null || need+=(python3-psycopg2)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_pg() { su postgres -s /bin/bash -c "$*"; }

mkdir -p "$dir" && chown postgres "$dir"
if [ ! -d "$dir/data" ]; then
  as_pg "$pgbin/initdb -D '$dir/data' -E UTF8 --locale=C --auth-local=trust --auth-host=scram-sha-256 -U postgres" >/dev/null
fi
if ! as_pg "$pgbin/pg_ctl -D '$dir/data' status" >/dev/null 2>&1; then
  as_pg "$pgbin/pg_ctl -D '$dir/data' -w -l '$dir/postgres.log' -o \"-p $pgport -k '$dir' -c listen_addresses=127.0.0.1\" start" >/dev/null
fi
export PGOPTIONS='-c client_min_messages=warning'
psql=("$pgbin/psql" -h "$dir" -p "$pgport" -U postgres -v ON_ERROR_STOP=1 -q)
"${psql[@]}" -d postgres -c "DROP DATABASE IF EXISTS \"$db\"" -c "CREATE DATABASE \"$db\"" \
  -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$user') THEN CREATE ROLE $user LOGIN; END IF; END \$\$" \
  -c "ALTER ROLE $user PASSWORD '$pass'" -c "ALTER ROLE $user SET search_path = dbo, public" >/dev/null
for f in types schema procedures seed; do "${psql[@]}" -d "$db" -f "$here/$f.sql" 2>&1 | grep -v 'NOTICE\|is only a shell' || true; done
"${psql[@]}" -d "$db" -c "GRANT USAGE ON SCHEMA dbo, sys TO $user" -c "GRANT ALL ON ALL TABLES IN SCHEMA dbo, sys TO $user" \
  -c "GRANT ALL ON ALL SEQUENCES IN SCHEMA dbo, public TO $user"

nohup /usr/bin/python3 "$here/tds.py" --port "$port" --pg-port "$pgport" --default-db "$db" >"$dir/tds.log" 2>&1 &
echo $! >"$dir/tds.pid"
for _ in $(seq 50); do
  if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then echo "stand-in answers on 127.0.0.1:$port"; exit 0; fi
  sleep 0.2
done
echo "stand-in did not start; see $dir/tds.log" >&2; exit 1
