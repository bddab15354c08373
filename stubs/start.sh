#!/usr/bin/env bash
# Builds everything and starts the program with its ApiBaseUrl pointed at this machine.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Welnovel.sln
API_PORT=${API_PORT:-5080}
out=src/bin/Debug/net48
sed -i "s#<value>[^<]*/api/</value>#<value>http://localhost:$API_PORT/api/</value>#" "$out/Welnovel.exe.config"
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono "$out/Welnovel.exe"; else xvfb-run -a mono "$out/Welnovel.exe"; fi
