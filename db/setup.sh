#!/usr/bin/env bash
# Installs PostgreSQL if missing, starts it, creates the database intranetu8 and loads
# db/schema.sql; safe to run again. Then runs the command given, if any, with
# GX_CONNECTION_DEFAULT pointed at that database unless it is set already.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /usr/lib/postgresql/*/bin/postgres 2>/dev/null)" ]; then
	apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
read -r version cluster port _ _ datadir _ < <(pg_lsclusters -h)
if ! pg_isready -q -p "$port"; then
	# a server that doesn't answer left its lock files behind (a stopped machine): they'd stop the start
	rm -f "/var/run/postgresql/.s.PGSQL.$port.lock" "$datadir/postmaster.pid"
	pg_ctlcluster "$version" "$cluster" start
fi
as_postgres() { su postgres -c "$1"; }
as_postgres "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'intranetu8'\"" | grep -q 1 ||
	as_postgres "psql -qc \"CREATE ROLE intranetu8 LOGIN PASSWORD 'intranetu8'\""
as_postgres "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname = 'intranetu8'\"" | grep -q 1 ||
	as_postgres "createdb -O intranetu8 intranetu8"
PGPASSWORD=intranetu8 PGOPTIONS=--client-min-messages=warning psql -q -h localhost -U intranetu8 -d intranetu8 -v ON_ERROR_STOP=1 -f schema.sql
cd ..
export GX_CONNECTION_DEFAULT="${GX_CONNECTION_DEFAULT:-Host=localhost;Database=intranetu8;Username=intranetu8;Password=intranetu8}"
[ $# -eq 0 ] || exec "$@"
