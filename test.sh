#!/usr/bin/env bash
# Builds, starts the stand-ins the tests need, runs every test under Mono, stops what it started.
# Last line: "N passed, M failed".
set -uo pipefail
cd "$(dirname "$0")"
./build.sh >/dev/null || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
dotnet build tests/Tests.csproj -nologo -v q -clp:NoSummary >/dev/null || { dotnet build tests/Tests.csproj -nologo -v q; echo "0 passed, 1 failed"; exit 1; }

source stubs/run.sh
start_web || { echo "0 passed, 1 failed"; exit 1; }
news_env

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -xml .run-results.xml | tee .run-log.txt
total=$(grep -o 'total="[0-9]*"' .run-results.xml | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' .run-results.xml | head -1 | grep -o '[0-9]*')
errors=$(grep -o 'errors="[0-9]*"' .run-results.xml | head -1 | grep -o '[0-9]*')
total=${total:-0}; failed=$(( ${failed:-1} + ${errors:-0} ))
rm -f .run-results.xml .run-log.txt
echo "$(( total - failed )) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
