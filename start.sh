#!/usr/bin/env bash
# Starts the API stand-in when it is not running, then the program with a launch link
# (default: known customer 1001 at the program's own version).
cd "$(dirname "$0")"
exe=DownLoadManager/bin/Debug/net48/DownLoadManager.exe
[ -f "$exe" ] || dotnet build DownLoadManager.slnx -nologo -v q -clp:ErrorsOnly || exit 1
if ! (exec 3<>/dev/tcp/127.0.0.1/5089) 2>/dev/null; then
  nohup python3 stubs/api_stub.py >/tmp/ldm-stub.out 2>&1 &
  sleep 1
fi
export PATH="$PWD/stubs/browser:$PATH"
exec mono "$exe" "${1:-ldm:launch?data=1001|puid|1.0.0.0|$(cat /proc/sys/kernel/random/uuid)}"
