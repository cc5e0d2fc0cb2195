#!/usr/bin/env bash
# Builds the site and its tests, starts PostgreSQL and the site on a database without the schema
# renleren_uploadfile, runs the tests against it, then stops what it started.
set -e
cd "$(dirname "$0")"
pg_isready -q || service postgresql start
psql_postgres() { su postgres -c "psql -tAc \"$1\""; }
[ -n "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'renleren'")" ] ||
    psql_postgres "CREATE ROLE renleren LOGIN PASSWORD 'renleren'"
[ -n "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'renleren'")" ] ||
    psql_postgres "CREATE DATABASE renleren OWNER renleren"
PGOPTIONS=--client-min-messages=warning psql -q postgresql://renleren:renleren@localhost/renleren -c 'DROP SCHEMA IF EXISTS renleren_uploadfile CASCADE'
dotnet build tests/UploadFile.Tests
mkdir -p run
setsid ./start.sh > run/site.log 2>&1 &
site=$!
trap 'kill -- -$site' EXIT
for i in $(seq 120); do
    (exec 3<>/dev/tcp/127.0.0.1/9000 && exec 4<>/dev/tcp/127.0.0.1/8080) 2>/dev/null && break
    sleep 1
done
dotnet test tests/UploadFile.Tests --no-build
