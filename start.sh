#!/usr/bin/env bash
# Starts BrideTra against the SQL Server stand-in: builds if needed, starts the stand-in on
# 127.0.0.1 (data in data/, an empty AutoTraq3 database on first start), then runs BrideTra under
# Mono. The stand-in stops when BrideTra closes.
set -euo pipefail
cd "$(dirname "$0")"

PORT=${BRIDETRA_SQL_PORT:-14330}
LOGIN=sa
PASSWORD='BrideTra#1'

if [ ! -f PeldaZo/bin/Debug/net48/BrideTra.exe ] || [ ! -f stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe ]; then
  dotnet build PeldaZo.sln -nologo -v q
fi

mkdir -p data
[ -f data/AutoTraq3.db ] || : > data/AutoTraq3.db

mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe "$PORT" data "$LOGIN" "$PASSWORD" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
echo "In BrideTra: server 127.0.0.1,$PORT, SQL Server Authentication, user $LOGIN, password $PASSWORD"

mono PeldaZo/bin/Debug/net48/BrideTra.exe
