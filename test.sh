#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono; installs what a new machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-devel)
[ -f /usr/lib/mono/4.5/WindowsBase.dll ] || need+=(libmono-windowsbase4.0-cil)
[ -f /usr/lib/mono/4.5/System.Windows.Forms.dll ] || need+=(libmono-system-windows-forms4.0-cil)
[ -f /usr/lib/mono/4.5/System.Data.dll ] || need+=(libmono-system-data4.0-cil)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build TAC.slnx -nologo -v q

runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
MONO_IOMAP=all mono "$runner" tests/DataTACLib.Tests/bin/Debug/net48/DataTACLib.Tests.dll -noshadow -parallel none | tee /tmp/tac-tests.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/tac-tests.log | tail -1)
if [ -n "$summary" ]; then
  read -r total errors failed skipped <<<"$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
  echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
fi
exit "$rc"
