#!/usr/bin/env bash
# Starts, idempotently, the stand-ins that let the program print on this machine, then runs the
# given command with them (with no command: builds and starts the program):
# - libwinspool.drv.so, built from winspool.c: the Windows print spooler, found on LD_LIBRARY_PATH;
# - cupsd with a raw queue $SBPL_QUEUE, to which the spooler stand-in hands each job through lp;
# - the label printer, a device: nc listening on 127.0.0.1:$SBPL_PORT behind that queue, which
#   appends every job it receives to $SBPL_PRINTED.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
export SBPL_QUEUE=${SBPL_QUEUE:-SBPL_Stub} SBPL_PORT=${SBPL_PORT:-9100} SBPL_PRINTED=${SBPL_PRINTED:-/tmp/sbpl-printed.bin}

gcc -shared -fPIC -O2 -Wall -o "$root/stubs/libwinspool.drv.so" "$root/stubs/winspool.c"
export LD_LIBRARY_PATH="$root/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all

touch "$SBPL_PRINTED"
if ! pgrep -f "nc -dlk 127.0.0.1 $SBPL_PORT" >/dev/null; then
    setsid nc -dlk 127.0.0.1 "$SBPL_PORT" </dev/null >>"$SBPL_PRINTED" 2>/dev/null &
fi
running() { [ "$(LC_ALL=C lpstat -r 2>/dev/null)" = "scheduler is running" ]; }
if ! running; then
    cupsd </dev/null >/dev/null 2>&1
    for _ in $(seq 50); do running && break; sleep 0.2; done
fi
lpstat -p "$SBPL_QUEUE" >/dev/null 2>&1 || lpadmin -p "$SBPL_QUEUE" -E -v "socket://127.0.0.1:$SBPL_PORT"
echo "printer stand-in: queue $SBPL_QUEUE; printed bytes land in $SBPL_PRINTED" >&2

if [ $# -eq 0 ]; then
    dotnet build "$root/src" >&2
    set -- mono "$root/src/bin/Debug/net48/DrvSBPL_C.exe"
fi
exec "$@"
