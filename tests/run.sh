#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build JalneviaDb.slnx -v q -nologo
bash tests/mariadb.sh jalnevia_test
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono stubs/TdsServer/bin/Debug/net48/TdsServer.exe tests/sqlserver.schema 14330 &
trap 'kill $!' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
cd tests/bin/Debug/net48
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Jalnevia.Db.Tests.dll
