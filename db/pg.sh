#!/usr/bin/env bash
# Local PostgreSQL for QuadeVan: a trust-auth cluster in $QUADEVAN_PGDATA (/var/lib/quadevan/pg) on 127.0.0.1:5433.
#   db/pg.sh up                  start the cluster (created when missing)
#   db/pg.sh create NAME [KIND]  (re)create database NAME from db/ (KIND quadevan, the default) or stubs/softland/ (KIND softland)
#   db/pg.sh ensure NAME [KIND]  create it when missing; for an existing quadevan database, (re)load db/rules.sql and db/functions/
#   db/pg.sh down                stop the cluster
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
bin=/usr/lib/postgresql/15/bin
data="${QUADEVAN_PGDATA:-/var/lib/quadevan/pg}"
port=5433
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/bash -c "$*"; else bash -c "$*"; fi; }
psql_() { "$bin/psql" -h 127.0.0.1 -p $port -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
sql_files() {
  case "${1:-quadevan}" in
    quadevan) echo "$root/db/schema.sql $root/db/rules.sql $(ls "$root"/db/functions/*.sql 2>/dev/null) $root/db/seed.sql" ;;
    softland) echo "$root/stubs/softland/schema.sql" ;;
  esac
}
case "$1" in
  up)
    if [ ! -f "$data/PG_VERSION" ]; then
      mkdir -p "$data"; [ "$(id -u)" = 0 ] && chown postgres "$data"
      as_pg "$bin/initdb -D '$data' -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null"
    fi
    if ! "$bin/pg_isready" -h 127.0.0.1 -p $port -q; then
      as_pg "$bin/pg_ctl -D '$data' -l '$data/log' -o \"-p $port -k /tmp -c listen_addresses=127.0.0.1\" -w start >/dev/null"
    fi ;;
  create)
    psql_ -d postgres -c "DROP DATABASE IF EXISTS \"$2\" WITH (FORCE)" -c "CREATE DATABASE \"$2\""
    for f in $(sql_files "${3:-quadevan}"); do [ -f "$f" ] && psql_ -d "$2" -f "$f"; done ;;
  ensure)
    if [ -z "$(psql_ -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname='$2'")" ]; then "$0" create "$2" "${3:-quadevan}"
    elif [ "${3:-quadevan}" = quadevan ]; then
      for f in "$root"/db/rules.sql "$root"/db/functions/*.sql; do psql_ -d "$2" -f "$f"; done   # CREATE OR REPLACE: brings an existing database up to date
    fi ;;
  down)
    as_pg "$bin/pg_ctl -D '$data' -m fast stop" || true ;;
esac
