#!/usr/bin/env bash
# Starts what the app needs on this machine, then the app on the console device:
# MariaDB with the schema (stand-in for the SQL Server), the update server (stubs/update served on
# 127.0.0.1:8642), and the outside addresses the app reaches pointed at this machine.
set -e
here=$(cd "$(dirname "$0")" && pwd)
bash "$here/mariadb.sh"
if ! (exec 3<>/dev/tcp/127.0.0.1/8642) 2>/dev/null; then
  python3 -m http.server 8642 --bind 127.0.0.1 --directory "$here/update" >/dev/null 2>&1 &
  sleep 1
fi
export MILEVAN_VERSION_URL=${MILEVAN_VERSION_URL:-http://127.0.0.1:8642/versionn.txt}
export MILEVAN_PING_HOST=${MILEVAN_PING_HOST:-127.0.0.1}
export MILEVAN_REGISTER_SERVER=${MILEVAN_REGISTER_SERVER:-127.0.0.1}
dotnet build "$here/Device/Device.csproj" -v q -nologo >/dev/null
# The web site's https pages the app calls (after a comment or an allocation) go to a closed local
# port: they fail, with no lookup or traffic off this machine.
export https_proxy=http://127.0.0.1:9
exec dotnet "$here/Device/bin/Debug/net10.0/MILEVAN.Device.dll"
