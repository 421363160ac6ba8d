#!/usr/bin/env bash
# Baut M-Call, M_Tools und die Tests und führt die Tests unter Mono in Xvfb aus.
# Scheitert, wenn der Bau oder ein Test scheitert oder kein Test lief.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/M-Call.Tests/M-Call.Tests.csproj -c Release
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
ausgabe=$(mktemp)
trap 'rm -f "$ausgabe"' EXIT
status=0
PATH="$PWD/stubs/bin:$PATH" xvfb-run -a -s "-screen 0 1600x1000x24" \
  mono "$runner" tests/M-Call.Tests/bin/Release/net48/M-Call.Tests.dll -noshadow -parallel none \
  | tee "$ausgabe" || status=$?
summe=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$ausgabe" | tail -n 1)
[ -n "$summe" ] || { echo "Keine Testzusammenfassung: kein Test lief."; exit 1; }
read -r gesamt fehler gescheitert ausgelassen <<< "$(echo "$summe" | grep -o '[0-9]*' | tr '\n' ' ')"
echo "$((gesamt - fehler - gescheitert - ausgelassen)) passed, $((fehler + gescheitert)) failed, $ausgelassen skipped"
[ "$gesamt" -gt 0 ] || { echo "Kein Test lief."; exit 1; }
exit $status
