#!/usr/bin/env bash
# Builds setup.exe and the stand-ins in stubs/, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

bash stubs/win32/build.sh
bash stubs/client/build.sh
dotnet build tests
. stubs/env.sh
bash stubs/windows-state.sh

if ! [ -e "/tmp/.X11-unix/X${DISPLAY#:}" ]; then
    Xvfb "$DISPLAY" -screen 0 1024x768x24 >/dev/null 2>&1 &
    trap 'kill $! 2>/dev/null' EXIT
    sleep 2
fi

# The tests install and remove the application: they get a home of their own, so the
# registry (~/.mono/registry) and the folders of this user stay as they are.
home=$(mktemp -d)
HOME="$home" DOTNET_CLI_HOME="$home" dotnet test tests --no-build
rm -rf "$home"
