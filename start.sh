#!/usr/bin/env bash
# Builds the player and the backend stand-in, serves the backend on 127.0.0.1:APP_PORT (5080),
# runs the player against it with standard input passed through, and stops the backend after.
set -e
cd "$(dirname "$0")"
PORT="${APP_PORT:-5080}"
URL="http://127.0.0.1:$PORT/"

dotnet build player/Player.csproj -nologo -v q >&2
dotnet build stubs/Backend/Backend.csproj -nologo -v q >&2

dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll "$PORT" >&2 &
BACKEND=$!
trap 'kill "$BACKEND" 2>/dev/null || true' EXIT

for i in $(seq 1 100); do
	if curl -s -o /dev/null "${URL}backend/auth/getUserLogged/"; then break; fi
	if [ "$i" = 100 ] || ! kill -0 "$BACKEND" 2>/dev/null; then
		echo "start.sh: the backend did not answer on $URL" >&2
		exit 1
	fi
	sleep 0.2
done

APP_BACKEND_URL="$URL" dotnet player/bin/Debug/net10.0/Player.dll
