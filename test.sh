#!/usr/bin/env bash
# Builds everything (the three parts, the stand-ins in stubs/ and the tests) and runs all the
# tests under Mono, with the stand-ins loaded and an X display from Xvfb.
set -e
top=$(cd "$(dirname "$0")" && pwd)
cd "$top"
dotnet build UploadSystem.slnx
export MONO_IOMAP=all
export LD_PRELOAD="$top/stubs/win32/lib/libkernel32.so"
export LD_LIBRARY_PATH="$top/stubs/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$top/stubs/winrar:$PATH"
xvfb-run -a dotnet test UploadSystem.slnx --no-build "$@"
