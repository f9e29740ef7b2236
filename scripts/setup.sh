#!/usr/bin/env bash
# Installs what the program needs here (Mono, Xvfb, CUPS with a PDF queue, fonts, gcc), builds
# the stand-ins under stubs/ and the program, and starts cupsd with the queue named PDF.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
need=""
for p in mono-complete xvfb xauth cups printer-driver-cups-pdf fonts-wqy-zenhei poppler-utils gcc sqlite3 libsqlite3-0; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
bash "$root/stubs/build.sh"
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
# a second cups-pdf queue whose name holds "ip" without starting with it, for the routing test;
# Mono reads the list of printers once per process, so it is made before the tests start
lpstat -p Receipt >/dev/null 2>&1 || lpadmin -p Receipt -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
dotnet build "$root/tests/PrintClient.Tests" -nologo -v q
