#!/usr/bin/env bash
# Installs what is missing, builds the solution, checks the project's limits and runs every test
# under Mono (windows under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"

missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb"
command -v sqlite3 >/dev/null || missing="$missing sqlite3"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

dotnet build PeldaZo.sln -nologo -v q
../shared/limits

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
result=$(mktemp)
status=0
xvfb-run -a mono "$runner" tests/PeldaZo.Tests/bin/Debug/net48/PeldaZo.Tests.dll -noappdomain -xml "$result" || status=$?
# The plain closing line: passed and failed counts from the runner's report.
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("tests: %d passed, %d failed, %d skipped" % (int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", 0)), int(a.get("skipped"))))
PY
rm -f "$result"
exit $status
