#!/bin/sh
# Builds the program, the tests and the Win32 stand-in, then runs the tests under Mono and Xvfb
# with a home of their own (desktop, data folder and Mono's registry start empty) and in a PID
# namespace of their own, where the file watcher on "/" works.
set -e
cd "$(dirname "$0")"
make -s -C stubs/win32
dotnet build tests/Fences.Tests
home=$(mktemp -d)
mkdir -p "$home/Desktop"
xvfb-run -a -s "-screen 0 1280x1024x24" unshare -fp --mount-proc \
    env HOME="$home" USERPROFILE="$home" TEMP=/tmp MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/win32/bin" \
    dotnet test --no-build tests/Fences.Tests "$@"
