#!/bin/bash
# ./start.sh SETTINGS: builds if needed, then runs the collector stand-in and the host example together in one
# private network namespace (loopback only) with MONO_IOMAP=all. The collector listens at the PORT of
# DllCurrentPath/CommSett.txt (3000 without one) and prints what the agent sends. It places the extractor
# stand-in 7zg.exe in DllCurrentPath.
set -eo pipefail
cd "$(dirname "$0")"
SETTINGS="$(realpath "$1")"
./build.sh > /dev/null

DLLPATH="$(sed -n 's/^DllCurrentPath=//p' "$SETTINGS" | tr '\\' '/')"
PORT="$(sed -n 's/.*<PORT>\([0-9]*\)<\/PORT>.*/\1/p' "$DLLPATH/CommSett.txt" 2>/dev/null || true)"
PORT="${PORT:-3000}"
# the Linux reader starts the maker's extractor from DllCurrentPath
[ -d "$DLLPATH" ] && cp stubs/7zg/bin/Debug/net48/7zg.exe "$DLLPATH/"

exec unshare -n sh -c "ip link set lo up && export MONO_IOMAP=all
mono stubs/Collector/bin/Debug/net48/Collector.exe $PORT &
COLLECTOR=\$!
sleep 1
mono examples/AgentHost/bin/Debug/net48/AgentHost.exe '$SETTINGS'
STATUS=\$?
sleep 1
kill \$COLLECTOR
exit \$STATUS"
