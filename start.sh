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
  services)
    start_web reuse
    (cd out/App && mono ServicesExample.exe "$@") ;;
  *)
    echo "usage: ./start.sh NAME [ARGS...]"
    echo "NAME: web (the web stand-in, in the foreground), service, services"
    exit 2 ;;
esac
