#!/bin/bash
# Builds the native stand-ins of stubs/ into stubs/bin/ with gcc:
#   libadvapi32.so  Windows' advapi32.dll CryptoAPI (advapi32.c; needs Debian's libssl-dev)
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libadvapi32.so advapi32.c -lcrypto
