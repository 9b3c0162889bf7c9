#!/bin/bash
# Builds everything and runs the tests under Mono; the stand-ins the tests need must be running
# (.ci/run starts them).  Prints the closing line "N passed, N failed".
. "$(dirname "$0")/../scripts/env.sh"
set -o pipefail
dotnet build "$ROOT/VisualGroups.sln" -nologo -v q > "$RUN/log/build.out" 2>&1 || { grep -E "error" "$RUN/log/build.out" | sort -u | head -40; echo "0 passed, 1 failed"; exit 1; }
runner="$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)"
mono "$runner" "$(exe tests VisualGroups.Tests.dll)" -noappdomain -parallel none -xml "$RUN/log/tests.xml" | tee "$RUN/log/tests.out"
rc=$?
python3 - "$RUN/log/tests.xml" <<'PY'
import sys, xml.etree.ElementTree as E
a = E.parse(sys.argv[1]).getroot().findall("assembly")
print("%d passed, %d failed" % (sum(int(x.get("passed")) for x in a), sum(int(x.get("failed")) + int(x.get("errors", 0)) for x in a)))
PY
exit $rc
