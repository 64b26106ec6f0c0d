#!/usr/bin/env bash
# Installs what is missing, builds, and runs the tests: bash run.sh test
set -euo pipefail
cd "$(dirname "$0")"

install_missing() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    dotnet build tests/MiriTia.Tests -c Release -nologo -v q -clp:ErrorsOnly
}

run_tests() {
    local packages results
    packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
    results=$(mktemp)
    mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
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
    test) install_missing; build; run_tests ;;
    *) echo "usage: bash run.sh test" >&2; exit 2 ;;
esac
