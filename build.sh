#!/usr/bin/env bash
# Builds the whole solution (PriraDex.exe with its Modules folder) and runs the tests under Mono.
set -e -o pipefail
cd "$(dirname "$0")"
dotnet build PriraDex.sln -nologo -v quiet
dotnet test tests/PriraDex.Tests/PriraDex.Tests.csproj --no-build -nologo 2>&1 | tee /tmp/priradex-test.log
# The plain closing line: "N passed, N failed".
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' /tmp/priradex-test.log | tail -1
