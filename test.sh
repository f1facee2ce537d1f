#!/bin/bash
# Builds every project and runs the xunit tests under Mono and Xvfb. The X server runs with -noreset, so a
# program that starts while the last other one closes its window still finds it.
set -e
cd "$(dirname "$0")"
dotnet build Syvetix.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Syvetix.Tests/bin/Debug/net48/Syvetix.Tests.dll -noshadow "$@"
