#!/bin/bash
# Starts the stand-ins on this machine (127.0.0.1) in the background, after `dotnet build WELTADOR.slnx`:
#   SQL Server stand-in on 14330, MES server stand-in on 18080, NORTATIX gateway stand-in on 19201/19202.
# Their data and logs go to $STUBS_DATA (default stubs/data); the gateway's printed labels to $STUBS_DATA/prints.jsonl.
# Sourcing it sets STUBS_PIDS; `kill $STUBS_PIDS` stops them.
root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export STUBS_DATA="${STUBS_DATA:-$root/data}"
mkdir -p "$STUBS_DATA"
STUBS_PIDS=""
start() {  # name port command...; started again if it dies while it starts
    local name=$1 port=$2 try pid; shift 2
    for try in 1 2 3; do
        "$@" > "$STUBS_DATA/$name.log" 2>&1 &
        pid=$!
        for i in $(seq 1 100); do
            (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
            sleep 0.1
        done
        sleep 0.3
        if kill -0 $pid 2>/dev/null; then STUBS_PIDS="$STUBS_PIDS $pid"; return 0; fi
    done
    echo "$name did not start on port $port" >&2
}
start sqlserver 14330 dotnet "$root/SqlServer/bin/Debug/net10.0/SqlServer.dll" 14330 "$STUBS_DATA/weltador.db"
start gateway 19201 dotnet "$root/Gateway/bin/Debug/net10.0/Gateway.dll" --port 19201 --prints "$STUBS_DATA/prints.jsonl"
if [ -f "$root/MesServer/bin/Debug/net10.0/MesServer.dll" ]; then
    start messerver 18080 dotnet "$root/MesServer/bin/Debug/net10.0/MesServer.dll" 18080
fi
export STUBS_PIDS
