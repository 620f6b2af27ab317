#!/usr/bin/env bash
# The README's test command: builds the solution, starts the MUD stand-in, runs the tests and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
run=$(mktemp -d)
pids=()
cleanup() {
  kill "${pids[@]}" 2>/dev/null || true
  rm -rf "$run"
}
trap cleanup EXIT

wait_for_port() {
  for _ in $(seq 120); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "nothing answers on port $1" >&2
  return 1
}

dotnet build IpcOsRestoreToolCreator.sln

dotnet stubs/MudServer/bin/Debug/net10.0/MudServer.dll --urls http://localhost:5080 > "$run/mud.log" 2>&1 &
pids+=($!)
wait_for_port 5080

export PATH="$PWD/stubs:$PATH"
dotnet test IpcOsRestoreToolCreator.sln --no-build
