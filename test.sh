#!/usr/bin/env bash
# Restores and builds the solution, starts the stand-ins (stubs/start.sh), runs the tests, stops the stand-ins.
set -u
cd "$(dirname "$0")"
dotnet build Installer.sln || exit 1
started=0
if [ -x stubs/start.sh ]; then
  stubs/start.sh || { stubs/stop.sh; exit 1; }
  started=1
fi
dotnet test tests/Installer.Tests/Installer.Tests.csproj --no-build
status=$?
[ "$started" = 1 ] && stubs/stop.sh
exit $status
