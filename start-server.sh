#!/bin/bash
# Starts what the server needs, in the background: the RavenDB stand-ins on 8081 (server database
# and shard JG) and 8082 (shard JG1), Mono's FastCGI server with the web app, and nginx serving it
# on 127.0.0.1:8080. Build first (README). Logs go to /tmp/ddbs-*.log.
cd "$(dirname "$0")"
stubs/RavenServer/start.sh
fastcgi-mono-server4 /applications=/:"$PWD/001_DDBSServer/src" /socket=tcp:127.0.0.1:9000 > /tmp/ddbs-fastcgi.log 2>&1 &
nginx -p "$PWD/001_DDBSServer" -c nginx.conf > /tmp/ddbs-nginx.log 2>&1 &
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/api/samples && exit 0
    sleep 2
done
echo "the server did not answer on 127.0.0.1:8080" >&2
exit 1
