#!/bin/bash
# Starts the two RavenDB stand-ins in the background, unless they already run: port 8081 (the
# server's database and shard JG) and port 8082 (shard JG1). Logs go to /tmp/ddbs-raven*.log.
cd "$(dirname "$0")"
for port in 8081 8082; do
    pgrep -f "RavenServer.exe $port" > /dev/null ||
        mono bin/Debug/net48/RavenServer.exe $port > /tmp/ddbs-raven$port.log 2>&1 &
done
sleep 1
