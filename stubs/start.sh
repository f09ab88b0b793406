#!/bin/bash
# Starts the stand-in NWN game server, then the launcher with stubs/ as its working folder;
# the server is stopped when the launcher closes.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo NwnServer
dotnet build -v q -nologo ../src
mono NwnServer/bin/Debug/net48/NwnServer.exe &
trap 'kill $!' EXIT
mono ../src/bin/Debug/net48/OpenNWNPatcher.exe
