#!/usr/bin/env bash
# ./start.sh NAME [ARGS...]: starts one program or example with the stand-ins it needs.
set -uo pipefail
cd "$(dirname "$0")"
name="${1:-}"; shift || true
[ -d out/App ] || ./build.sh
source stubs/run.sh
case "$name" in
  web)
    mono stubs/WebStub/bin/Debug/net48/WebStub.exe ;;
  services)
    start_web reuse
    (cd out/App && mono ServicesExample.exe "$@") ;;
  *)
    echo "usage: ./start.sh NAME [ARGS...]"
    echo "NAME: web (the web stand-in, in the foreground), services"
    exit 2 ;;
esac
