#!/usr/bin/env bash
# Builds and runs all tests against a throwaway PostgreSQL cluster of their own, on a socket in a temporary folder.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
dir=$(mktemp -d)
port=$((20000 + RANDOM % 20000))
chown postgres "$dir"
runuser -u postgres -- "$bin/initdb" -D "$dir/data" -A trust -U postgres >/dev/null
runuser -u postgres -- "$bin/pg_ctl" -D "$dir/data" -l "$dir/log" -o "-k $dir -p $port -c listen_addresses=''" -w start >/dev/null
trap 'runuser -u postgres -- "$bin/pg_ctl" -D "$dir/data" -m fast stop >/dev/null; rm -rf "$dir"' EXIT
export ManicTimeTestPostgreSql="Host=$dir;Port=$port;Username=postgres;Database=postgres"
dotnet test "$here/ManicTimeServer.Tests.csproj" "$@"
