#!/usr/bin/env bash
# Starts the API stand-in on a loopback port, waits until it answers, runs the Launcher against it, stops the server on exit.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5180}"
DATA="${DATA:-$HOME/.lanviza}"
API_STATE="${API_STATE:-${DATA%/}.api-state.json}"
dotnet build LanviZa.sln -v q -nologo >&2
dotnet run --no-build --project stubs/ApiServer -- --urls "http://127.0.0.1:$PORT" --state "$API_STATE" >"${API_LOG:-/dev/stderr}" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
	curl -s -o /dev/null "http://127.0.0.1:$PORT/" && break
	sleep 0.2
done
LANVIZA_API_URL="http://127.0.0.1:$PORT" dotnet run --no-build --project stubs/Launcher -- --data "$DATA" "$@"
