#!/bin/bash
# Runs bin/Upgrader.exe under mono against the stand-in download server, then with the server stopped.
cd "$(dirname "$0")/.."
export PORT=${PORT:-8065} MONO_IOMAP=all windir=$(mktemp -d)
export DOWNLOAD_URL="http://127.0.0.1:$PORT/cgi-bin/download_exe?id=65"
mkdir "$windir/Temp"
passed=0 failed=0
check() { if [ "$2" = "$3" ]; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL: $1: got '$2', want '$3'"; fi; }
upgrade() { (cd "$windir/Temp" && timeout 60 mono "$OLDPWD/bin/Upgrader.exe"); }

bash stubs/server.sh >/dev/null 2>&1 & server=$!
for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 1; done
check "installer runs" "$(upgrade)" "stand-in installer ran"
check "download deleted" "$(ls "$windir/Temp")" ""
start=$SECONDS
check "download fails: ends without installing" "$(windir=$windir/none timeout 60 mono bin/Upgrader.exe)$((SECONDS - start < 10))" 1

kill $server; wait $server
start=$SECONDS
check "server down: nothing done" "$(upgrade)$(ls "$windir/Temp")" ""
check "server down: ends within seconds" "$((SECONDS - start < 10))" 1

echo "$passed passed, $failed failed"
[ $failed = 0 ]
