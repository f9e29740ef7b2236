#!/usr/bin/env bash
# Installs what is missing, builds the stand-ins and the program, starts cupsd with the PDF
# queue, and runs the tests under Xvfb (the page handlers draw through the main window).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/setup.sh"
export LD_LIBRARY_PATH="$root/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
cd "$root/tests/PrintClient.Tests"
xvfb-run -a dotnet test --no-build "$@"
