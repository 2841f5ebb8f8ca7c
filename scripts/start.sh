#!/usr/bin/env bash
# Builds everything and starts it: the SQL Server stand-in, the outside servers' stand-ins,
# fastcgi-mono-server4 with Api as the web root, and nginx on 127.0.0.1:8080.
#   scripts/start.sh             keep the database in .run/erp.db (made from schema.sql the first time)
#   scripts/start.sh FILE.sql... a fresh database from schema.sql and then FILE.sql... (test data)
# Prints the base URL once everything answers; Ctrl-C stops what it started.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
mkdir -p "$RUN" "$ROOT/Api/From/Image"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

dotnet build "$ROOT/Api/Api.csproj" -nologo -v q >"$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -nologo -v q -o "$RUN/sqlserver" >>"$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
if [ -f "$ROOT/stubs/Outside/Outside.csproj" ]; then
  dotnet build "$ROOT/stubs/Outside/Outside.csproj" -nologo -v q -o "$RUN/outside" >>"$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
fi

pids=()
stop() { trap - INT TERM EXIT; kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null; }
trap stop INT TERM EXIT
# a port still held by an earlier run is freed first
for port in 14330 8091 9000 8080; do fuser -k -n tcp $port >/dev/null 2>&1 || true; done

DB=$RUN/erp.db
if [ $# -gt 0 ] || [ ! -f "$DB" ]; then
  set -- "$ROOT/Db/sql/schema.sql" "$@"
fi
dotnet "$RUN/sqlserver/SqlServer.dll" --db "$DB" --port 14330 "$@" >"$RUN/sqlserver.log" 2>&1 & pids+=($!)
if [ -d "$RUN/outside" ]; then
  dotnet "$RUN/outside/Outside.dll" --port 8091 --data "$ROOT/stubs/Outside/data" >"$RUN/outside.log" 2>&1 & pids+=($!)
fi
fastcgi-mono-server4 /applications=/:"$ROOT/Api" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 & pids+=($!)
sed -e "s|__ROOT__|$ROOT|g" -e "s|__RUN__|$RUN|g" "$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" >"$RUN/nginx.log" 2>&1 & pids+=($!)

for i in $(seq 1 120); do
  if curl -s -m 20 "http://127.0.0.1:8080/api.ashx/no/such?t=x" | grep -q errId && grep -q listening "$RUN/sqlserver.log"; then
    echo "http://127.0.0.1:8080"
    wait -n "${pids[@]}" || true
    echo "a service stopped: see $RUN/*.log" >&2
    exit 1
  fi
  for p in "${pids[@]}"; do kill -0 "$p" 2>/dev/null || { echo "a service did not start: see $RUN/*.log" >&2; tail -20 "$RUN"/*.log >&2; exit 1; }; done
  sleep 1
done
echo "the host did not answer: see $RUN/*.log" >&2
exit 1
