#!/usr/bin/env bash
# Builds the site (APIWeb, into APIWeb/bin) and serves it as IIS would: fastcgi-mono-server4 runs the
# application, nginx in front of it, both on 127.0.0.1; also the SONMA stand-in (stubs/SonmaServer). Prints the base URL.
#   bash start.sh          build and start (APIWEB_PORT=8080, APIWEB_FCGI_PORT=9000 by default)
#   bash start.sh stop     stop what it started
# Logs and pids are in run/; the stand-in databases are in APIWeb/App_Data.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
SITE=$ROOT/APIWeb
RUN=$ROOT/run
PORT=${APIWEB_PORT:-8080}
FCGI_PORT=${APIWEB_FCGI_PORT:-9000}

stop() {
    if [ -f "$RUN/nginx.pid" ]; then
        nginx -c "$RUN/nginx.conf" -s quit 2>/dev/null || kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
        rm -f "$RUN/nginx.pid"
    fi
    for name in fastcgi sonma; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

if [ "${1:-}" = "stop" ]; then
    stop
    echo "stopped"
    exit 0
fi

stop
dotnet build APIWeb/APIWeb.csproj -nologo -v q
dotnet build stubs/SonmaServer/SonmaServer.csproj -nologo -v q -o "$RUN/sonma"

mkdir -p "$RUN/tmp" "$SITE/App_Data"
chmod 1777 "$RUN/tmp"   # nginx workers run as another user when started by root
sed -e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" \
    nginx.conf.template > "$RUN/nginx.conf"

# The SONMA service stand-in, on the port of HostUrl in the app's Config/Sonma.xml.
SONMA_PORT=$(sed -n 's|.*<HostUrl>http://127\.0\.0\.1:\([0-9]*\).*|\1|p' "$SITE/Config/Sonma.xml")
setsid nohup mono "$RUN/sonma/SonmaServer.exe" "$SONMA_PORT" "$SITE/Config/Sonma.xml" > "$RUN/sonma.log" 2>&1 < /dev/null &
echo $! > "$RUN/sonma.pid"

setsid nohup fastcgi-mono-server4 --applications="/:$SITE" --socket="tcp:127.0.0.1:$FCGI_PORT" \
    --printlog --loglevels=Standard > "$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
setsid nohup nginx -c "$RUN/nginx.conf" > "$RUN/nginx.out" 2>&1 < /dev/null &

URL="http://127.0.0.1:$PORT"
for _ in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "$URL/Index/Index" || true)
    for name in fastcgi sonma; do
        if ! kill -0 "$(cat "$RUN/$name.pid")" 2>/dev/null; then
            echo "$name did not start; see run/$name.log" >&2
            stop
            exit 1
        fi
    done
    if [ "$code" != "000" ] && [ "$code" != "502" ] && [ "$code" != "504" ]; then
        echo "$URL  (GET /Index/Index -> $code; stop: bash start.sh stop; logs: run/)"
        exit 0
    fi
    sleep 0.5
done
echo "no answer at $URL after 60 s; see run/fastcgi.log and run/nginx-error.log" >&2
exit 1
