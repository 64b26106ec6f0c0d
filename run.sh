#!/usr/bin/env bash
# Installs what is missing and builds, then
#   bash run.sh start   serves the example host on 127.0.0.1:$MIRITIA_PORT (8080) in the foreground;
#   bash run.sh test    starts the same host on 127.0.0.1:$MIRITIA_TEST_PORT (8081), runs the tests, stops it.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)

install_missing() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    dotnet build tests/MiriTia.Tests -c Release -nologo -v q -clp:ErrorsOnly
}

# Lays the example pages, the views and the built assemblies out as a site in .build/$1, and
# starts fastcgi-mono-server4 behind nginx on port $2; nginx runs in the foreground when $3 is "fg".
start_host() {
    local dir="$root/.build/$1" port=$2
    local site="$dir/site"
    rm -rf "$dir"
    mkdir -p "$site/bin" "$site/_controltemplates/15/MiriTia" "$dir/tmp"
    cp example/*.aspx example/Site.master example/web.config "$site/"
    cp src/MiriTia/Foundation/Common/Controls/*.ascx "$site/_controltemplates/15/MiriTia/"
    cp src/bin/Release/net48/*.dll "$site/bin/"
    sed -e "s#PORT#$port#; s#SITE#$site#; s#SOCKET#$dir/tmp/mono.sock#; s#TEMP#$dir/tmp#g" example/nginx.conf > "$dir/tmp/nginx.conf"
    fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$dir/tmp/mono.sock" > "$dir/tmp/mono.log" 2>&1 &
    echo $! > "$dir/tmp/mono.pid"
    if [ "${3:-}" = fg ]; then
        trap 'kill $(cat "$dir/tmp/mono.pid") 2>/dev/null' EXIT
        echo "Serving on http://127.0.0.1:$port/"
        nginx -c "$dir/tmp/nginx.conf" -g 'daemon off;'
    else
        nginx -c "$dir/tmp/nginx.conf"
    fi
}

stop_host() {
    local dir="$root/.build/$1"
    nginx -c "$dir/tmp/nginx.conf" -s stop 2>/dev/null || true
    kill "$(cat "$dir/tmp/mono.pid")" 2>/dev/null || true
}

# Waits until the host answers its first page (Mono compiles the pages on first use).
wait_for() {
    python3 - "$1" <<'PY'
import sys, time, urllib.request
for _ in range(180):
    try:
        urllib.request.urlopen(sys.argv[1], timeout=30)
        sys.exit(0)
    except Exception:
        time.sleep(1)
sys.exit('host did not start')
PY
}

run_tests() {
    local packages results port=${MIRITIA_TEST_PORT:-8081}
    packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
    results=$(mktemp)
    start_host test "$port"
    trap 'stop_host test' EXIT
    wait_for "http://127.0.0.1:$port/Dashboard.aspx"
    MIRITIA_URL="http://127.0.0.1:$port" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
        tests/MiriTia.Tests/bin/Release/net48/MiriTia.Tests.dll -noshadow -xml "$results" || true
    python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
passed, failed = int(a.get('passed')), int(a.get('failed')) + int(a.get('errors'))
print(f'{passed} passed, {failed} failed')
sys.exit(1 if failed or not passed else 0)
PY
}

case "${1:-}" in
    start) install_missing; build; start_host start "${MIRITIA_PORT:-8080}" fg ;;
    test) install_missing; build; run_tests ;;
    *) echo "usage: bash run.sh start|test" >&2; exit 2 ;;
esac
