#!/bin/sh
# Starts the program under Mono as a fresh machine runs it, with what it needs from stubs/: the
# Win32 stand-in on the library path and the update service's stand-in on 127.0.0.1:8731, where
# FencesLoader.exe.config points the program. USERPROFILE and TEMP, unset on Linux, are set here,
# and a PID namespace of its own lets the file watcher on "/" work; it lasts while an instance
# runs, so an update's restart survives. Without a DISPLAY it starts Xvfb. Arguments go to
# FencesLoader.exe, which runs the data folder's Fences.dll.
# UPDATE_FILES names the folder the update stand-in serves (default: an empty one).
set -e
cd "$(dirname "$0")"
make -s -C stubs/win32
dotnet build src/FencesLoader
mkdir -p "$HOME/Desktop" "${UPDATE_FILES:=$HOME/updater-ws/files}"
python3 stubs/updater-ws/server.py --port 8731 --files "$UPDATE_FILES" --data "$HOME/updater-ws" &
server=$!
trap 'kill $server' EXIT
set -- unshare -fp --mount-proc env USERPROFILE="$HOME" TEMP="${TEMP:-/tmp}" MONO_IOMAP=all \
    LD_LIBRARY_PATH="$PWD/stubs/win32/bin" sh -c \
    'mono src/FencesLoader/bin/Debug/net48/FencesLoader.exe "$@"; while pgrep -f "^[^ ]*mono[^ ]* .*FencesLoader.exe" > /dev/null; do sleep 1; done' \
    sh "$@"
if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a -s "-screen 0 1280x1024x24" "$@"; fi
