#!/usr/bin/env bash
# Starts the company server stand-in and the stand-in phone with the app pointed at it.
# Type into the phone: tap TEXT, type LABEL=TEXT, back, quit.
# Settings: CALRILIO_PORT (server port, 5080), CALRILIO_DATA (phone data folder, ./phone-data),
# CALRILIO_DEVICE (device id), CALRILIO_GPS ("lat,lon", the device's position fix), CALRILIO_DENY
# (the permissions denied: location, camera), CALRILIO_ASK (the permissions not asked for yet),
# CALRILIO_NO_SMS (set: no SMS), CALRILIO_PHOTO (the picture file the camera and album hold).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Phone/Phone.csproj -v q -nologo >&2
dotnet build stubs/Server/Server.csproj -v q -nologo >&2
port=${CALRILIO_PORT:-5080}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do grep -q "stand-in on" server.log 2>/dev/null && break; sleep 0.1; done
export CALRILIO_SERVER=http://127.0.0.1:$port
export CALRILIO_DATA=${CALRILIO_DATA:-$PWD/phone-data}
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
