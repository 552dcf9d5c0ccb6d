#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono, inside Xvfb for Windows Forms.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PritaRo.slnx -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results="tests/PritaRo.Tests/bin/Release/net48/results.xml"
rc=0
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/PritaRo.Tests/bin/Release/net48/PritaRo.Tests.dll -noshadow -parallel none -xml "$results" || rc=$?
passed=$(grep -o 'passed="[0-9]*"' "$results" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$results" | head -1 | tr -dc 0-9)
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
exit $rc
