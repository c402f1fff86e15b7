#!/bin/bash
# Builds src/, the stand-ins and the tests, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"
source ./install.sh
dotnet build tests/Dorrabex.EvneNo.Web.Tests/Dorrabex.EvneNo.Web.Tests.csproj -nologo -v q
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    src/bin/Dorrabex.EvneNo.Web.Tests.dll -noshadow -parallel none "$@"
