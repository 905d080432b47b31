#!/usr/bin/env bash
# Builds everything (program, side assemblies, stand-ins, native stand-ins) and runs the tests under Mono.
set -eu
cd "$(dirname "$0")"
dotnet build tests/tests.csproj -nologo -v q
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/tests.dll -noappdomain "$@"
