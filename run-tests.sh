#!/usr/bin/env bash
# Installs what is missing (mono, Xvfb, a window manager, xdotool), builds the solution and runs
# the tests under Xvfb. The tests start their own API stand-in (stubs/api_stub.py) on port 5090.
set -uo pipefail
cd "$(dirname "$0")"
need=""
for pair in mono:mono-complete Xvfb:xvfb openbox:openbox xdotool:xdotool python3:python3; do
  command -v "${pair%%:*}" >/dev/null 2>&1 || need="$need ${pair#*:}"
done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null || exit 1
fi
dotnet build DownLoadManager.slnx -nologo -v q -clp:ErrorsOnly || exit 1

display=:$((90 + RANDOM % 100))
Xvfb "$display" -screen 0 1280x900x24 >/dev/null 2>&1 &
xvfb=$!
sleep 1
DISPLAY=$display openbox >/dev/null 2>&1 &
wm=$!
sleep 1
results=$(mktemp --suffix .xml)
rm -f "$results"
(cd Tests/bin/Debug/net48 && DISPLAY=$display PATH="$PWD/../../../../stubs/browser:$PATH" \
  timeout 1500 mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  Tests.dll -parallel none -xml "$results")
kill $wm $xvfb 2>/dev/null
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
except Exception as e:
    print("0 passed, 1 failed (no test results: %s)" % e)
    sys.exit(1)
passed, failed = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors"))
print("%d passed, %d failed" % (passed, failed))
sys.exit(1 if failed or not passed else 0)
PY
