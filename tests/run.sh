#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build JalneviaDb.slnx -v q -nologo
bash tests/mariadb.sh jalnevia_test
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cd tests/bin/Debug/net48
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Jalnevia.Db.Tests.dll
