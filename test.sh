#!/usr/bin/env bash
# Builds src/ and the tests, runs them under Mono and prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/QuadeVan.Tests/QuadeVan.Tests.csproj -nologo -v q
# Throw-away databases for the tests, made anew from db/ and stubs/softland/.
db/pg.sh up
db/pg.sh create quadevan_test
db/pg.sh create softland_test softland
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
MONO_IOMAP=all mono "$runner" tests/QuadeVan.Tests/bin/QuadeVan.Tests.dll -noshadow | tee .test-output
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+' .test-output | tail -1)
rm -f .test-output
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit "$status"
