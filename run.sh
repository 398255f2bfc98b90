#!/usr/bin/env bash
# Starts the host (with its FTP server) or the client under Mono, with the stand-ins from stubs/:
#   ./run.sh host      ./run.sh client
set -e
top=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
export LD_PRELOAD="$top/stubs/win32/lib/libkernel32.so"
export LD_LIBRARY_PATH="$top/stubs/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$top/stubs/winrar:$PATH"
case "$1" in
  host)
    mkdir -p /srv/upload/FTP
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d /srv/upload/FTP -u upload -P upload &
    trap "kill $!" EXIT
    cd "$top/002_UploadHost/bin/Debug/net48"
    mono UploadHost.exe ;;
  client)
    cd "$top/003_UploadFiles/bin/Debug/net48"
    exec mono UploadFiles.exe ;;
  *)
    echo "usage: $0 host|client" >&2; exit 2 ;;
esac
