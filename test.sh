#!/bin/bash
# Builds everything, then runs the tests under Mono in a private network namespace.
# Last line: "N passed, N failed". Exits non-zero on any build or test failure.
set -eo pipefail
cd "$(dirname "$0")"

./build.sh

RUNNER="$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe)"
OUT="$(mktemp)"
set +e
unshare -n sh -c "ip link set lo up && MONO_IOMAP=all mono '$RUNNER' tests/LogReader.Tests/bin/Debug/net48/LogReader.Tests.dll -parallel none -noshadow $*" 2>&1 | tee "$OUT"
STATUS=${PIPESTATUS[0]}
set -e

SUMMARY="$(grep -E 'Total: [0-9]+' "$OUT" | tail -1)"
rm -f "$OUT"
TOTAL=$(echo "$SUMMARY" | sed -nE 's/.*Total: ([0-9]+).*/\1/p')
FAILED=$(echo "$SUMMARY" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
ERRORS=$(echo "$SUMMARY" | sed -nE 's/.*Errors: ([0-9]+).*/\1/p')
SKIPPED=$(echo "$SUMMARY" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
if [ -z "$TOTAL" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
echo "$((TOTAL - FAILED - SKIPPED)) passed, $((FAILED + ERRORS)) failed"
[ "$STATUS" -eq 0 ] && [ "$FAILED" -eq 0 ] && [ "$ERRORS" -eq 0 ]
