#!/bin/bash
# Stand-in environment: runs a command as it would run on the workshop PC. Inside a private mount
# namespace (nothing outside changes) /etc/hosts points the server names the code uses at
# 127.0.0.1 (or the loopback address stubs/robot/hosts gives), and /sys/class/tty lists the
# stand-in serial ports so that SerialPort.GetPortNames() reports them. Needs root (unshare -m, mount).
# Usage: stubs/robot/run.sh <command> [args...]
set -e
here="$(cd "$(dirname "$0")" && pwd)"
ports="${STANDIN_PORTS:-ttyUSB9 ttyUSB10 ttyUSB11 ttyUSB12}"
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
    hosts="$1"; ports="$2"; shift 2
    mount -t tmpfs tmpfs /sys/class/tty
    for port in $ports; do mkdir -p "/sys/class/tty/$port/device/tty"; done
    mount --bind "$hosts" /etc/hosts
    exec "$@"
' run.sh "$hosts" "$ports" "$@"
