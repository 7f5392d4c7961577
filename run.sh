#!/usr/bin/env bash
# ./run.sh serves the site at http://127.0.0.1:8080/; ./run.sh test runs the tests on a fresh database.
set -e
cd "$(dirname "$0")"
dotnet build src
[ "$1" != test ] || rm -rf src/App_Data/Licensing.db src/Storage
[ -f src/App_Data/Licensing.db ] || sqlite3 src/App_Data/Licensing.db < src/App_Data/Licensing.sql
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 &
trap "kill $!; nginx -p $PWD/ -c nginx.conf -s stop" EXIT
nginx -p "$PWD/" -c nginx.conf
for i in $(seq 60); do curl -sfo /dev/null http://127.0.0.1:8080/ && break; sleep 1; done
if [ "$1" = test ]; then dotnet test tests; else wait; fi
