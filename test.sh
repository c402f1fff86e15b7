#!/bin/bash
# Builds src/, the stand-ins and the tests, starts the program (the hub tests talk to it on
# 127.0.0.1:8080), runs the tests under Mono, and stops the program again.
set -e
cd "$(dirname "$0")"
source ./install.sh
./start.sh
trap ./stop.sh EXIT
dotnet build tests/Dorrabex.EvneNo.Web.Tests/Dorrabex.EvneNo.Web.Tests.csproj -nologo -v q
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    src/bin/Dorrabex.EvneNo.Web.Tests.dll -noshadow -parallel none "$@"
