#!/usr/bin/env bash
# Builds everything, starts the stand-ins in stubs/ on this machine, points the program's
# ApiBaseUrl at the back-office replacement and runs the program; the stand-ins stop with it.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Welnovel.sln
API_PORT=${API_PORT:-5080}
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/WebApi/bin/Debug/net10.0/WebApi.dll --urls "http://localhost:$API_PORT" & pids+=($!)
dotnet stubs/TallyServer/bin/Debug/net10.0/TallyServer.dll --urls http://localhost:9000 & pids+=($!)
out=src/bin/Debug/net48
sed -i "s#<value>[^<]*/api/</value>#<value>http://localhost:$API_PORT/api/</value>#" "$out/Welnovel.exe.config"
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono "$out/Welnovel.exe"; else xvfb-run -a mono "$out/Welnovel.exe"; fi
