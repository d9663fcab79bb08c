#!/usr/bin/env bash
# Builds, starts the stand-ins the tests need, runs every test under Mono, stops what it started.
# Last line: "N passed, M failed".
set -uo pipefail
cd "$(dirname "$0")"
./build.sh || { echo "0 passed, 1 failed"; exit 1; }

source stubs/run.sh
start_web && start_sql || { echo "0 passed, 1 failed"; exit 1; }
news_env

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# InstallTreeTests creates an application domain, which under Mono disturbs other tests: it runs alone.
count() { grep -o "$1=\"[0-9]*\"" .run/results.xml | head -1 | grep -o '[0-9]*' || echo 0; }
total=0; failed=0
for filter in "-noclass Tests.InstallTreeTests" "-class Tests.InstallTreeTests"; do
  mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow $filter -xml .run/results.xml
  if [ -f .run/results.xml ]; then
    total=$(( total + $(count total) )); failed=$(( failed + $(count failed) + $(count errors) ))
  else
    failed=$(( failed + 1 ))
  fi
  rm -f .run/results.xml
done
echo "$(( total - failed )) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
