#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build JalneviaDb.slnx -v q -nologo
bash tests/mariadb.sh jalnevia_test
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono stubs/TdsServer/bin/Debug/net48/TdsServer.exe tests/sqlserver.schema 14330 &
tds=$!
# The site twice, from copies whose Web.config points at the tests' databases: AuthRequire true on
# port 18080 and false on 18081.
site=$(mktemp -d)
trap 'kill $tds; bash 003_JalneviaDbWeb/start.sh "$site/true" 18080 stop; bash 003_JalneviaDbWeb/start.sh "$site/false" 18081 stop' EXIT
for auth in true false; do
  mkdir "$site/$auth" && cp -r 003_JalneviaDbWeb/*.aspx 003_JalneviaDbWeb/Web.config 003_JalneviaDbWeb/bin "$site/$auth"
  sed -i -e "s|Data Source=sample.db|Data Source=$PWD/tests/bin/Debug/net48/test.db|" -e 's|,14331|,14330|' \
    -e 's|Database=jalnevia;|Database=jalnevia_test;|' -e "s|\"AuthRequire\" value=\"true\"|\"AuthRequire\" value=\"$auth\"|" "$site/$auth/Web.config"
done
bash 003_JalneviaDbWeb/start.sh "$site/true" 18080
bash 003_JalneviaDbWeb/start.sh "$site/false" 18081
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
for port in 18080 18081; do
  for _ in $(seq 60); do curl -s -o /dev/null "http://127.0.0.1:$port/Index.aspx" && break; sleep 1; done
done
(cd tests/bin/Debug/net48 && xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Jalnevia.Db.Tests.dll)
