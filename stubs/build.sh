#!/bin/sh
# Builds the stand-ins: libCOMPOSDLL.so (receipt-printer SDK) and netprinter (network printer).
set -e; cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libCOMPOSDLL.so composdll.c
gcc -O2 -Wall -o netprinter netprinter.c
