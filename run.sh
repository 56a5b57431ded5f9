#!/usr/bin/env bash
# Builds the library, starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1 with a new
# database from the three scripts, then runs the tests or the example under Mono, and stops it.
# Usage: bash run.sh test | bash run.sh example
set -uo pipefail
cd "$(dirname "$0")"
PORT=14333
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

build() { dotnet build "$1" -c Release -nologo -v q "-clp:ErrorsOnly;NoSummary" || exit 1; }

build stubs/SqlServer/SqlServer.csproj
rm -rf .data
stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn $PORT .data \
  Security=src/Database/Security.sql Milins=stubs/milins.sql Jx001=stubs/jx001.sql > standin.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for _ in $(seq 1 100); do
  grep -q listening standin.log 2>/dev/null && break
  kill -0 $SERVER 2>/dev/null || { cat standin.log; exit 1; }
  sleep 0.2
done

case "${1:-test}" in
  test)
    build tests/Security.Tests/Security.Tests.csproj
    RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
    mono "$RUNNER" tests/Security.Tests/bin/Release/net48/Security.Tests.dll -noshadow -xml test-results.xml
    rc=$?
    counts=$(grep -o '<assembly [^>]*>' test-results.xml 2>/dev/null | head -1)
    passed=$(echo "$counts" | sed -n 's/.* passed="\([0-9]*\)".*/\1/p')
    failed=$(echo "$counts" | sed -n 's/.* failed="\([0-9]*\)".*/\1/p')
    echo "${passed:-0} passed, ${failed:-0} failed"
    [ -n "$passed" ] && [ "$passed" -gt 0 ] || rc=1
    exit $rc
    ;;
  example)
    build example/Example.csproj
    mono example/bin/Release/net48/Example.exe
    ;;
  *) echo "usage: bash run.sh test|example"; exit 2 ;;
esac
