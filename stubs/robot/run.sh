#!/bin/bash
# Stand-in environment: runs a command as it would run on the workshop PC. Inside a private mount
# namespace (nothing outside changes) /etc/hosts points the server names the code uses at
# 127.0.0.1 (or the loopback address stubs/robot/hosts gives), and /sys/class/tty lists the
# stand-in serial ports so that SerialPort.GetPortNames() reports them. Each stand-in port is a socat pty linked as /dev/<port> and relayed to the unix
# socket /tmp/standin-<port>.sock, where a device stand-in (stubs/robot/robot.py) connects; the port
# stays while stand-ins stop and start. Needs root (unshare -m, mount) and socat.
# Usage: stubs/robot/run.sh [--robot RS|RC|RX|RK] <command> [args...]
#   --robot starts the robot stand-in of that family on the first port for the whole run.
#   STANDIN_PORTS names the ports, the robot's first (default "ttyUSB9 ttyUSB10 ttyUSB11 ttyUSB12");
#   runs at the same time on one machine need different names.
set -e
command -v socat > /dev/null || { echo "run.sh needs socat (apt-get install socat)" >&2; exit 1; }
here="$(cd "$(dirname "$0")" && pwd)"
robot=""
if [ "$1" = "--robot" ]; then robot="$2"; shift 2; fi
export STANDIN_PORTS="${STANDIN_PORTS:-ttyUSB9 ttyUSB10 ttyUSB11 ttyUSB12}"
hosts="$(mktemp)"
trap 'rm -f "$hosts"' EXIT
{
    cat /etc/hosts
    # A line holds a name (pointed at 127.0.0.1) or a loopback address and a name
    grep -v '^#' "$here/hosts" | while read -r first name; do
        if [ -n "$name" ]; then echo "$first $name"; elif [ -n "$first" ]; then echo "127.0.0.1 $first"; fi
    done
} > "$hosts"

unshare -m sh -c '
    hosts="$1"; here="$2"; robot="$3"; shift 3
    mount -t tmpfs tmpfs /sys/class/tty
    for port in $STANDIN_PORTS; do
        mkdir -p "/sys/class/tty/$port/device/tty"
        rm -f "/tmp/standin-$port.sock"
        # A line whose stand-in went away reports a broken pipe: not shown
        socat -t 0 "PTY,link=/dev/$port,raw,echo=0,unlink-close=0" "UNIX-LISTEN:/tmp/standin-$port.sock,fork" 2> /dev/null &
        pids="$pids $!"
    done
    for port in $STANDIN_PORTS; do
        for try in $(seq 100); do [ -S "/tmp/standin-$port.sock" ] && break; sleep 0.05; done
    done
    mount --bind "$hosts" /etc/hosts
    if [ -n "$robot" ]; then python3 "$here/robot.py" "$robot" > /dev/null & pids="$pids $!"; fi
    status=0
    "$@" || status=$?
    kill $pids
    wait
    for port in $STANDIN_PORTS; do [ -L "/dev/$port" ] && rm "/dev/$port"; done
    exit $status
' run.sh "$hosts" "$here" "$robot" "$@"
