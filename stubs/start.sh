#!/usr/bin/env bash
# Brings up the stand-ins for the hosts these machines lack: PostgreSQL 15 with the elbert
# database (the schema src/Data/Elbert.sql), and slapd on 127.0.0.1:389 as the Active Directory,
# configured from stubs/ldap. Safe to run twice.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

if ! command -v slapd >/dev/null || ! command -v ldapsearch >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq slapd ldap-utils >/dev/null
fi

# Pid and lock files left by an earlier boot can name a live process: when no server answers, clear them.
answer=0; pg_isready -q || answer=$?
if [ "$answer" -eq 2 ]; then
    rm -f /var/lib/postgresql/15/main/postmaster.pid /var/run/postgresql/.s.PGSQL.5432.lock
    pg_ctlcluster 15 main start || true
fi
for _ in $(seq 50); do pg_isready -q && break; sleep 0.2; done
psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }
[ -n "$(psql_admin "-c \"SELECT 1 FROM pg_roles WHERE rolname = 'elbert'\"")" ] ||
    psql_admin "-c \"CREATE ROLE elbert LOGIN PASSWORD 'elbert'\""
[ -n "$(psql_admin "-c \"SELECT 1 FROM pg_database WHERE datname = 'elbert'\"")" ] ||
    psql_admin "-c \"CREATE DATABASE elbert OWNER elbert\""
export PGPASSWORD=elbert
if [ -z "$(psql -h localhost -U elbert -d elbert -qtA -c "SELECT 1 FROM pg_tables WHERE schemaname = 'public'")" ]; then
    psql -h localhost -U elbert -d elbert -q -v ON_ERROR_STOP=1 -f "$here/../src/Data/Elbert.sql"
fi

if ! ldapsearch -x -H ldap://127.0.0.1:389 -b DC=example,DC=com -s base >/dev/null 2>&1; then
    pkill -x slapd && sleep 1 || true
    cd "$here/ldap"
    rm -rf db && mkdir db
    slapadd -f slapd.conf -l entries.ldif
    slapd -f slapd.conf -h ldap://127.0.0.1:389/
    for _ in $(seq 50); do
        ldapsearch -x -H ldap://127.0.0.1:389 -b DC=example,DC=com -s base >/dev/null 2>&1 && break
        sleep 0.2
    done
fi
