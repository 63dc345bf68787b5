#!/usr/bin/env bash
# Builds setup.exe and the stand-ins in stubs/, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

bash stubs/win32/build.sh
bash stubs/client/build.sh
dotnet build tests

# Without a display, the tests' windows get an Xvfb of their own on a free display.
if [ -z "${DISPLAY:-}" ]; then
    display=90
    while [ -e "/tmp/.X11-unix/X$display" ] || [ -e "/tmp/.X$display-lock" ]; do display=$((display + 1)); done
    Xvfb ":$display" -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
    trap "kill $! 2>/dev/null || true" EXIT
    export DISPLAY=":$display"
    for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X$display" ] && break; sleep 0.2; done
fi
. stubs/env.sh
bash stubs/windows-state.sh

# The tests install and remove the application: they get a home of their own, so the
# registry (~/.mono/registry), the folders and the temp folder of this user stay as they are.
home=$(mktemp -d)
chmod 755 "$home" # one test runs setup.exe from here as another user
HOME="$home" DOTNET_CLI_HOME="$home" TMPDIR="$home" dotnet test tests --no-build
rm -rf "$home"
