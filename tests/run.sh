#!/usr/bin/env bash
# Build and test: installs MariaDB when missing, starts a throw-away server on 127.0.0.1 with the
# settings the program needs, loads src/Database/schema.sql, builds the program and runs the tests.
# Usage: bash tests/run.sh   (from any folder; SKIP_APP_BUILD=1 skips building src/ZaltaLio.csproj)
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q mariadb-server </dev/null
fi
export PATH="$PATH:/usr/sbin"

DB_DIR="$(mktemp -d "${TMPDIR:-/tmp}/zaltalio-db.XXXXXX")"
SOCK="$DB_DIR/mysqld.sock"
stop_server() {
    if [ -f "$DB_DIR/mysqld.pid" ]; then
        kill "$(cat "$DB_DIR/mysqld.pid")" 2>/dev/null || true
        for _ in $(seq 1 30); do [ -e "$DB_DIR/mysqld.pid" ] || break; sleep 1; done
    fi
    rm -rf "$DB_DIR"
}
trap stop_server EXIT

# First free port from 3307 on.
PORT=3307
while (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do PORT=$((PORT + 1)); done

mariadb-install-db --no-defaults --user=root --datadir="$DB_DIR/data" \
    --auth-root-authentication-method=normal --skip-test-db >"$DB_DIR/install.log" 2>&1 \
    || { cat "$DB_DIR/install.log"; exit 1; }
mariadbd --no-defaults --user=root --datadir="$DB_DIR/data" --socket="$SOCK" \
    --pid-file="$DB_DIR/mysqld.pid" --log-error="$DB_DIR/error.log" \
    --port="$PORT" --bind-address=127.0.0.1 --lower-case-table-names=1 \
    --sql-mode=NO_ENGINE_SUBSTITUTION --character-set-server=utf8mb4 \
    --collation-server=utf8mb4_unicode_ci </dev/null &
for _ in $(seq 1 60); do
    mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    sleep 1
done
mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null || { cat "$DB_DIR/error.log"; exit 1; }

export ZALTALIO_DB_HOST=127.0.0.1 ZALTALIO_DB_PORT="$PORT" ZALTALIO_DB_USER=zaltalio \
    ZALTALIO_DB_PASSWORD='test;pass' ZALTALIO_DB_NAME=zaltalio
mariadb --no-defaults --socket="$SOCK" -uroot <<SQL
CREATE USER 'zaltalio'@'%' IDENTIFIED BY '$ZALTALIO_DB_PASSWORD';
GRANT ALL ON *.* TO 'zaltalio'@'%';
CREATE DATABASE zaltalio;
SQL
mariadb --no-defaults --socket="$SOCK" -uroot zaltalio <src/Database/schema.sql

if [ -z "${SKIP_APP_BUILD:-}" ]; then
    dotnet build src/ZaltaLio.csproj
fi
dotnet test tests/ZaltaLio.Tests | tee "$DB_DIR/test.log"
sed -nE 's/.*Failed: *([0-9]+), Passed: *([0-9]+).*/\2 passed, \1 failed/p' "$DB_DIR/test.log"
