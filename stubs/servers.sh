#!/usr/bin/env bash
# Starts or stops the servers that the program and its tests use, each on 127.0.0.1 only:
# Debian's MariaDB (the real server, port 3307) for the MySQL tool window.
# Usage: bash stubs/servers.sh start|stop    (data under $BACKEND_SERVERS_DIR, default /tmp/backend-servers)
set -eu
DIR=${BACKEND_SERVERS_DIR:-/tmp/backend-servers}
MARIADB_PORT=3307

start() {
    mkdir -p "$DIR"
    if [ ! -d "$DIR/mariadb" ]; then
        mariadb-install-db --no-defaults --user="$(whoami)" --datadir="$DIR/mariadb" \
            --auth-root-authentication-method=socket --skip-test-db > "$DIR/mariadb-install.log"
    fi
    mariadbd --no-defaults --user="$(whoami)" --datadir="$DIR/mariadb" --bind-address=127.0.0.1 \
        --port=$MARIADB_PORT --socket="$DIR/mariadb.sock" --pid-file="$DIR/mariadb.pid" \
        --skip-name-resolve > "$DIR/mariadb.log" 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$DIR/mariadb.sock" -u root ping > /dev/null 2>&1 && break
        sleep 1
    done
    # The program's login: it reads mysql.user for the Users folder and makes the databases of a try.
    mariadb --no-defaults --socket="$DIR/mariadb.sock" -u root -e \
        "CREATE USER IF NOT EXISTS 'backend'@'%' IDENTIFIED BY 'backend'; GRANT ALL PRIVILEGES ON *.* TO 'backend'@'%' WITH GRANT OPTION;"
}

stop() {
    [ -S "$DIR/mariadb.sock" ] && mariadb-admin --no-defaults --socket="$DIR/mariadb.sock" -u root shutdown || true
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
