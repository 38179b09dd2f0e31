#!/usr/bin/env bash
# Installs and starts MariaDB, loads schema.sql, starts the short-link stand-in and runs the tests.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mysql < schema.sql
dotnet build stubs/TinyConverter
dotnet build tests
stubs/TinyConverter/bin/Debug/net10.0/TinyConverter &
trap "kill $!" EXIT
dotnet test tests --no-build
