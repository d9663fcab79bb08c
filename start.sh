#!/usr/bin/env bash
# ./start.sh NAME [ARGS...]: starts one program or example with the stand-ins it needs.
set -uo pipefail
cd "$(dirname "$0")"
name="${1:-}"; shift || true
case "$name" in
  *)
    echo "usage: ./start.sh NAME [ARGS...]"
    echo "no program or example is ready yet (see README)"
    exit 2 ;;
esac
