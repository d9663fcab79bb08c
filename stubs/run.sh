# Sourced by test.sh and start.sh: starts stand-ins in the background and stops them on exit.
mkdir -p .run
STUB_PIDS=()
stop_stubs() { [ ${#STUB_PIDS[@]} -gt 0 ] && kill "${STUB_PIDS[@]}" 2>/dev/null; wait 2>/dev/null; return 0; }
trap stop_stubs EXIT
port_open() { (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_port() {
  for _ in $(seq 100); do port_open "$1" && return 0; sleep 0.2; done
  echo "port $1 did not open" >&2; return 1
}
# The web stand-in on http://localhost:8780/; it writes its log (with the SMS codes) to .run/webstub.log.
# "start_web reuse" keeps one that is already running (as `./start.sh web` runs it).
start_web() {
  [ "${1:-}" = reuse ] && port_open 8780 && return 0
  export WEBSTUB_RELEASE="${WEBSTUB_RELEASE:-$PWD/.run/release/App}"
  export WEBSTUB_LOG="$PWD/.run/webstub.log"
  mono stubs/WebStub/bin/Debug/net48/WebStub.exe >"$WEBSTUB_LOG" 2>&1 &
  STUB_PIDS+=($!)
  wait_port 8780
}
# A newer release of one module for the update stand-in, in .run/release/App: the installed tree with
# Module/AccService rebuilt as version 1.0.1 (changed files) with its documentation file (an added file).
make_release() {
  rm -rf .run/release && mkdir -p .run/release && cp -r out/App .run/release/App
  dotnet build Lemon.Acc.Service.Impl/Lemon.Acc.Service.Impl.csproj -c Release -p:Version=1.0.1 \
    -p:GenerateDocumentationFile=true -nologo -v q >/dev/null || return 1
  rm -rf .run/release/App/Module/AccService_* && mkdir -p .run/release/App/Module/AccService_2
  cp Lemon.Acc.Service.Impl/bin/Release/net48/Lemon.Acc.{Service.Impl.dll,Service.Impl.xml,Metadata.dll} .run/release/App/Module/AccService_2/
}
# What Lemon.News needs: the engine stand-in (out/stubs) and the files it writes and reads in .run/.
news_env() {
  export LD_LIBRARY_PATH="$PWD/out/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
  export WKE_STUB_LOG="${WKE_STUB_LOG:-$PWD/.run/engine.log}" WKE_STUB_CONTROL="${WKE_STUB_CONTROL:-$PWD/.run/engine.control}"
}
# The SQL Server stand-in on 127.0.0.1,14330 (users sa / Lemon#2026 and reader / read0nly); it logs
# each statement to .run/sqlserver.log.
start_sql() {
  [ "${1:-}" = reuse ] && port_open 14330 && return 0
  SQLSTUB_DIR="$PWD/.run" python3 stubs/SqlServer/tds_server.py >"$PWD/.run/sqlserver.log" 2>&1 &
  STUB_PIDS+=($!)
  wait_port 14330
}
