#!/usr/bin/env bash
# Starts or stops the servers that the program and its tests use, each on 127.0.0.1 only:
# - Debian's MariaDB (the real server, port 3307) for the MySQL tool window;
# - Debian's PostgreSQL (port 5433) with the catalogue of SqlServerStandIn/catalog.sql, and the
#   SQL Server stand-in (SqlServerStandIn, port 1433) in front of it for the MS SQL tool window.
# Usage: bash stubs/servers.sh start|stop    (data under $BACKEND_SERVERS_DIR, default /tmp/backend-servers)
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
DIR=${BACKEND_SERVERS_DIR:-/tmp/backend-servers}
MARIADB_PORT=3307
PG_PORT=5433
STANDIN_PORT=1433
PG_BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

# PostgreSQL refuses to run as root: there it runs as Debian's postgres user.
as_postgres() {
    if [ "$(id -u)" -eq 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

start() {
    mkdir -p "$DIR/pg"
    [ "$(id -u)" -eq 0 ] && chown postgres "$DIR/pg"
    if [ ! -d "$DIR/mariadb" ]; then
        mariadb-install-db --no-defaults --user="$(whoami)" --datadir="$DIR/mariadb" \
            --auth-root-authentication-method=socket --skip-test-db > "$DIR/mariadb-install.log"
    fi
    mariadbd --no-defaults --user="$(whoami)" --datadir="$DIR/mariadb" --bind-address=127.0.0.1 \
        --port=$MARIADB_PORT --socket="$DIR/mariadb.sock" --pid-file="$DIR/mariadb.pid" \
        --skip-name-resolve > "$DIR/mariadb.log" 2>&1 &

    local fresh=""
    if [ ! -f "$DIR/pg/data/PG_VERSION" ]; then
        as_postgres "$PG_BIN/initdb" -D "$DIR/pg/data" -U postgres --auth=trust -E UTF8 > "$DIR/pg/initdb.log"
        fresh=1
    fi
    as_postgres "$PG_BIN/pg_ctl" -D "$DIR/pg/data" -l "$DIR/pg/postgres.log" -w \
        -o "-c listen_addresses=127.0.0.1 -p $PG_PORT -k $DIR/pg" start > /dev/null
    if [ -n "$fresh" ]; then
        psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $PG_PORT -U postgres -d template1 -f "$HERE/SqlServerStandIn/catalog.sql"
        psql -q -h 127.0.0.1 -p $PG_PORT -U postgres -d postgres -c "CREATE DATABASE master"
    fi

    dotnet build "$HERE/SqlServerStandIn" -c Release -o "$DIR/standin" > "$DIR/standin-build.log"
    dotnet "$DIR/standin/SqlServerStandIn.dll" $STANDIN_PORT "Host=127.0.0.1;Port=$PG_PORT;Username=postgres" \
        > "$DIR/standin.log" 2>&1 &
    echo $! > "$DIR/standin.pid"

    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$DIR/mariadb.sock" -u root ping > /dev/null 2>&1 \
            && (exec 3<> /dev/tcp/127.0.0.1/$STANDIN_PORT) 2> /dev/null && break
        sleep 1
    done
    # The program's login: it reads mysql.user for the Users folder and makes the databases of a try.
    mariadb --no-defaults --socket="$DIR/mariadb.sock" -u root -e \
        "CREATE USER IF NOT EXISTS 'backend'@'%' IDENTIFIED BY 'backend'; GRANT ALL PRIVILEGES ON *.* TO 'backend'@'%' WITH GRANT OPTION;"
}

stop() {
    [ -f "$DIR/standin.pid" ] && kill "$(cat "$DIR/standin.pid")" 2> /dev/null && rm -f "$DIR/standin.pid"
    [ -f "$DIR/pg/data/postmaster.pid" ] && as_postgres "$PG_BIN/pg_ctl" -D "$DIR/pg/data" -m fast stop > /dev/null
    [ -S "$DIR/mariadb.sock" ] && mariadb-admin --no-defaults --socket="$DIR/mariadb.sock" -u root shutdown
    return 0
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
