#!/usr/bin/env bash
# Builds and starts the program, with the network printer stand-in listening on 127.0.0.1:9100
# (what it receives lands in src/bin/Debug/net48/netprinter.out). Without a display it runs
# under Xvfb.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/setup.sh"
out="$root/src/bin/Debug/net48"
pgrep -f "netprinter 127.0.0.1" >/dev/null || "$root/stubs/netprinter" 127.0.0.1 "$out/netprinter.out" &
export LD_LIBRARY_PATH="$root/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" POS_PORT_DIR="$out"
cd "$out"
if [ -n "$DISPLAY" ]; then mono PrintClient.exe; else xvfb-run -a -s "-screen 0 1024x768x24" mono PrintClient.exe; fi
