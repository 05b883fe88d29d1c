#!/bin/bash
# Builds both programs, the native stand-in and the tests, starts the local servers and Xvfb,
# runs the xunit tests under mono, stops the servers and prints "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
ROOT=$PWD
export MONO_IOMAP=all
dotnet build tests/DriveMaker.Tests/DriveMaker.Tests.csproj -c Debug -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
if [ -x stubs/servers.sh ]; then bash stubs/servers.sh start || { echo "0 passed, 1 failed"; exit 1; }; fi
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
LOG=$(mktemp)
xvfb-run -a mono "$RUNNER" tests/DriveMaker.Tests/bin/Debug/net48/DriveMaker.Tests.dll -noshadow "$@" 2>&1 | tee "$LOG"
RC=${PIPESTATUS[0]}
if [ -x stubs/servers.sh ]; then bash stubs/servers.sh stop; fi
SUMMARY=$(grep -E "Total: [0-9]+" "$LOG" | tail -1)
TOTAL=$(echo "$SUMMARY" | sed -E 's/.*Total: ([0-9]+).*/\1/')
FAILED=$(echo "$SUMMARY" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
ERRORS=$(echo "$SUMMARY" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
SKIPPED=$(echo "$SUMMARY" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
rm -f "$LOG"
if [ -z "$SUMMARY" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((TOTAL - FAILED - SKIPPED)) passed, $((FAILED + ERRORS)) failed"
[ "$RC" -eq 0 ] && [ "$FAILED" -eq 0 ] && [ "$ERRORS" -eq 0 ]
