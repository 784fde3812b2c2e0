#!/usr/bin/env bash
# Installs what a new machine lacks, starts PostgreSQL with the databases that src/App.config names,
# and starts the email stand-in. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete postgresql
fi
if ! pg_isready -q; then
    rm -f /var/run/postgresql/.s.PGSQL.5432.lock  # left by a server that was killed
    pg_ctlcluster 15 main start
fi
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'aupost'\""
su postgres -c "psql -q -v ON_ERROR_STOP=1" < src/schema.sql
if ! pgrep -f stubs/email_service.py >/dev/null; then
    nohup python3 stubs/email_service.py > /tmp/email_service.log 2>&1 &
    sleep 1
fi
