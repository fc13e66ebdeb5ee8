#!/bin/bash
# Stand-in for one line (main or a backup) of the remote file servers: the HTTP file server
# (lighttpd, port 80, <root> served under /rt/, so http://<line's name>/rt/Files/ is <root>/Files/)
# and the FTP file server (ftp.py, port 2120) on one loopback address; stubs/robot/hosts gives
# each line's name its own address. Debian's lighttpd and python3-pyftpdlib; needs root (port 80).
# Usage: fileservers.sh start <address> <root> | stop <address>
set -e
here="$(cd "$(dirname "$0")" && pwd)"
run="/tmp/robotools-fileservers-$2"

stop() {
    for pid_file in "$run"/*.pid; do
        [ -f "$pid_file" ] || continue
        pid="$(cat "$pid_file")"; rm -f "$pid_file"
        kill "$pid" 2>/dev/null || true
        # Gone once it has no process left but a zombie (its parent may reap it much later)
        while ps -o stat= -p "$pid" | grep -qv '^Z'; do sleep 0.05; done
    done
}

case "$1" in
start)
    stop
    mkdir -p "$run/www"
    ln -sfn "$(cd "$3" && pwd)" "$run/www/rt"
    cat > "$run/http.conf" <<CONF
server.document-root = "$run/www"
server.bind = "$2"
server.port = 80
server.errorlog = "$run/http.log"
server.modules = ("mod_dirlisting")
dir-listing.activate = "enable"
CONF
    lighttpd -D -f "$run/http.conf" >>"$run/http.log" 2>&1 &
    echo $! > "$run/http.pid"
    /usr/bin/python3 "$here/ftp.py" "$2" 2120 "$(cd "$3" && pwd)" >>"$run/ftp.log" 2>&1 &
    echo $! > "$run/ftp.pid"
    # Ready once both ports take connections
    for _ in $(seq 100); do
        if (exec 3<>"/dev/tcp/$2/80") 2>/dev/null && (exec 3<>"/dev/tcp/$2/2120") 2>/dev/null; then exit 0; fi
        sleep 0.1
    done
    echo "file servers on $2 did not start: see $run/*.log" >&2; stop; exit 1
    ;;
stop)
    stop
    ;;
*)
    echo "usage: $0 start <address> <root> | stop <address>" >&2; exit 2
    ;;
esac
