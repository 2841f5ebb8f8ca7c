#!/usr/bin/env bash
# Builds everything, starts it on a fresh database (schema.sql + tests/seed/*.sql), runs the xunit
# tests under Mono, prints "N passed, N failed" and stops what it started.
set -u
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
mkdir -p "$RUN"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build "$ROOT/tests/Api.Tests/Api.Tests.csproj" -nologo -v q >"$RUN/test-build.log" 2>&1 || { cat "$RUN/test-build.log"; echo "0 passed, 1 failed"; exit 1; }

shopt -s nullglob
rm -f "$RUN/erp.db"
setsid "$ROOT/scripts/start.sh" "$ROOT"/tests/seed/*.sql >"$RUN/start.log" 2>&1 &
START=$!
trap 'kill -- -$START 2>/dev/null; wait $START 2>/dev/null' EXIT
for i in $(seq 1 300); do
  grep -q '^http://' "$RUN/start.log" && break
  kill -0 $START 2>/dev/null || break
  sleep 1
done
grep -q '^http://' "$RUN/start.log" || { cat "$RUN/start.log"; echo "0 passed, 1 failed"; exit 1; }

RUNNER=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
API_BASE=http://127.0.0.1:8080 mono "$RUNNER" "$ROOT/tests/Api.Tests/bin/Debug/net48/Api.Tests.dll" -noshadow | tee "$RUN/test.log"
line=$(grep -E 'Total: [0-9]+' "$RUN/test.log" | tail -1)
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(( $(echo "$line" | sed -E 's/.*Errors: ([0-9]+), Failed: ([0-9]+).*/\1 + \2/') ))
skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$line" ] || { total=0; failed=1; skipped=0; }
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
