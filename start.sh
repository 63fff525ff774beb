#!/usr/bin/env bash
# Builds the launcher and the stand-ins into out/, starts the stand-in server (stubs/) on 127.0.0.1,
# then the launcher under Mono (under xvfb-run where there is no display). Closing the launcher stops the server.
set -e
cd "$(dirname "$0")"
dotnet build src -o out -v q -nologo
dotnet build stubs/GameClient -o out/client -v q -nologo
dotnet build stubs/StubServer -o out/server -v q -nologo
mono out/server/StubServer.exe stubs/data/www stubs/data/accounts.txt 18080 44405 &
trap 'kill $!' EXIT
if [ -n "${DISPLAY:-}" ]; then mono out/ApexLauncher.exe; else xvfb-run -a mono out/ApexLauncher.exe; fi
