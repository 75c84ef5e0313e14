#!/bin/bash
# Builds JallaNix SRSync and its tests and runs them (under Xvfb, for the window's test) against
# MariaDB and the stand-ins that servicos.sh starts.
set -e
cd "$(dirname "$0")/.."
bash scripts/servicos.sh
dotnet build tests/JallaNix.Tests.csproj -nologo -v q
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
    tests/bin/Debug/net48/JallaNix.Tests.dll -noshadow -parallel none
