#!/usr/bin/env bash
# ./start.sh NAME [ARGS...]: starts one program or example with the stand-ins it needs.
set -uo pipefail
cd "$(dirname "$0")"
name="${1:-}"; shift || true
[ -d out/App ] || ./build.sh
source stubs/run.sh
case "$name" in
  web)
    WEBSTUB_RELEASE="${WEBSTUB_RELEASE:-$PWD/.run/release/App}" mono stubs/WebStub/bin/Debug/net48/WebStub.exe ;;
  service)
    # The local service host, from out/LMService as installed; its EventLog goes to .run/eventlog.
    make_release && start_web reuse || exit 1
    export MONO_EVENTLOG_TYPE="local:$PWD/.run/eventlog"
    (cd out/LMService && mono LMService.exe "$@") ;;
  news)
    # Lemon.News under Xvfb; the engine logs its calls to .run/engine.log, and a line such as
    # "open URL" or "call closeWindow" appended to .run/engine.control acts as the page would.
    start_web reuse || exit 1
    news_env
    (cd out/App/Plugin/NewsStarter_1 && xvfb-run -a mono Lemon.News.exe "$@") ;;
  importer)
    # e.g. ./start.sh importer "/program=KisJZW/server=127.0.0.1,14330/user=sa/password=Lemon#2026"
    start_sql reuse || exit 1
    mono examples/Importer/bin/Debug/net48/ImporterExample.exe "$@" ;;
  sqlserver)
    SQLSTUB_DIR="$PWD/.run" python3 stubs/SqlServer/tds_server.py ;;
  services)
    start_web reuse
    (cd out/App && mono ServicesExample.exe "$@") ;;
  *)
    echo "usage: ./start.sh NAME [ARGS...]"
    echo "NAME: web, sqlserver (stand-ins, in the foreground), service, services, news, importer"
    exit 2 ;;
esac
