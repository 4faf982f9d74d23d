#!/usr/bin/env bash
# Builds src and starts what the page needs: one SQL Server stand-in per plant, fastcgi-mono-server4
# and nginx. Given a command, runs it and stops with its result; else stays running until stopped.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
rm -rf .run && mkdir -p .run
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap exit INT TERM
python3 stubs/sqlserver.py 14331 database/PYRefresh.sql stubs/plant1.sql > .run/plant1.log 2>&1 &
python3 stubs/sqlserver.py 14332 database/PYRefresh.sql stubs/plant2.sql > .run/plant2.log 2>&1 &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
nginx -p "$PWD" -c stubs/nginx.conf &
# The first request compiles the markup; wait for it before anyone browses.
for i in $(seq 60); do curl -sf -o /dev/null -u alice:alice http://127.0.0.1:8080/Default.aspx && break; sleep 1; done
if [ $# -gt 0 ]; then
    "$@"
else
    echo "Browse to http://127.0.0.1:8080/Default.aspx and sign in as alice (password alice) or bob (password bob)."
    wait
fi
