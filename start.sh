#!/usr/bin/env bash
# Builds the site and serves src/ on http://127.0.0.1:8080/ with fastcgi-mono-server4 behind nginx.
set -e
cd "$(dirname "$0")"
dotnet build src/UploadFile.csproj
mkdir -p run
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
trap 'kill $fastcgi' EXIT
nginx -p "$PWD/" -c nginx.conf -e run/error.log
