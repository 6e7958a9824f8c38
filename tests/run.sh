#!/usr/bin/env bash
# Test command: builds the pty shim (stubs/controller/ptyshim.c), preloads it so that Mono's SerialPort can open the
# device stand-in's pty, then runs every test from the repository root. Arguments go on to `dotnet test`.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p stubs/controller/bin
gcc -shared -fPIC -o stubs/controller/bin/libptyshim.so stubs/controller/ptyshim.c -ldl
export LD_PRELOAD="$PWD/stubs/controller/bin/libptyshim.so"
dotnet test Configurator.sln "$@"
