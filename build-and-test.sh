#!/usr/bin/env bash
# Installs what is missing, builds the whole suite into out/ and runs every test under Mono and
# Xvfb. Exits non-zero when the build or a test fails.
set -eo pipefail
cd "$(dirname "$0")"
packages="mono-complete xvfb xauth libgdiplus gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
dotnet build Suite.slnx -nologo -v q
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
xvfb-run -a mono "$runner" out/tests/Tests.dll -noshadow | tee out/tests/summary.txt
status=${PIPESTATUS[0]}
set -e
# The closing line in the plain form: "N passed, N failed".
awk -F'[:,]' '/Tests  Total:/ { t=$2; e=$4; f=$6; s=$8; printf "%d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s }' out/tests/summary.txt
exit $status
