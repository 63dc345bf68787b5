#!/bin/bash
# Builds win32.c into the libraries Mono loads for DllImport("kernel32.dll"),
# DllImport("Shell32.dll") and DllImport("advapi32.dll"). Run setup.exe with
# LD_LIBRARY_PATH=<this folder>/lib.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p lib
for name in kernel32 Shell32 advapi32
do
    gcc -shared -fPIC -O2 -Wall -o "lib/lib$name.so" win32.c
done
