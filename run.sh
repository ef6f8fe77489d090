#!/usr/bin/env bash
# Starts the picture-service stand-in on 127.0.0.1:5080, then the app on the phone stand-in,
# its requests sent there through the proxy setting. Stops the stand-in on exit.
set -e
cd "$(dirname "$0")"
dotnet build stubs/ApiServer -v q -nologo
dotnet build example -v q -nologo
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls http://127.0.0.1:5080 >/dev/null &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
http_proxy=http://127.0.0.1:5080 dotnet example/bin/Debug/net10.0/Example.dll
