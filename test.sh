#!/bin/bash
# Builds every project and runs the xunit tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build Syvetix.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Syvetix.Tests/bin/Debug/net48/Syvetix.Tests.dll -noshadow "$@"
