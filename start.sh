#!/usr/bin/env bash
# Starts the service as its host would: setup, build, the SMS gateway stand-in in the background,
# then the service in the foreground under mono-service. Stop it with Ctrl-C or kill $(cat $LOCK).
set -euo pipefail
cd "$(dirname "$0")"
LOCK=/tmp/ws_AutoSMSService.lock
SERVICE=src/Private_LIMS/ws_AutoSMSService/autososmsservice/AutoSMSService
bash setup.sh
dotnet build "$SERVICE/AutoSMSService.csproj"
dotnet build stubs/SmsGateway/SmsGateway.csproj
PORT=$(sed -n 's|.*key="URL" value="http://127.0.0.1:\([0-9]*\)/.*|\1|p' "$SERVICE/App.config")
mono stubs/SmsGateway/bin/Debug/net48/SmsGateway.exe "$PORT" &
trap "kill $! 2>/dev/null" EXIT
BIN="$PWD/$SERVICE/bin/Debug/net48"
mono-service --no-daemon -d:"$BIN" -l:"$LOCK" "$BIN/ws_AutoSMSService.exe"
