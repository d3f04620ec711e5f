#!/usr/bin/env bash
# Installs what is missing, builds the whole suite into out/ and runs every test under Mono and
# Xvfb. Exits non-zero when the build or a test fails.
set -eo pipefail
cd "$(dirname "$0")"
packages="mono-complete xvfb xauth libgdiplus gcc python3-aiosmtpd"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
dotnet build Suite.slnx -nologo -v q
export MONO_IOMAP=all
# The runner is copied beside the tests: the tray monitor's launchers look for their companions
# beside the folder of the running program.
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe* out/tests/
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.runner.*.dll out/tests/
# The run ends once the runner has printed its summary: a program under test that leaves a
# thread behind must not hold the build.
: > out/tests/summary.txt
setsid xvfb-run -a mono out/tests/xunit.console.exe out/tests/Tests.dll -noshadow > out/tests/summary.txt 2>&1 &
runner=$!
tail -f out/tests/summary.txt --pid=$runner &
until grep -q "Tests  Total:" out/tests/summary.txt || ! kill -0 $runner 2>/dev/null; do sleep 1; done
for i in $(seq 1 15); do kill -0 $runner 2>/dev/null || break; sleep 1; done
# the runner's process group holds every program that the tests started
kill -- -$runner 2>/dev/null || true
sleep 1
# The closing line in the plain form: "N passed, N failed".
awk -F'[:,]' '/Tests  Total:/ { t=$2; e=$4; f=$6; s=$8; printf "%d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s }' out/tests/summary.txt
grep -q "Tests  Total: [0-9]*, Errors: 0, Failed: 0," out/tests/summary.txt
