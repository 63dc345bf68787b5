#!/bin/bash
# Builds the stand-in NORVOVEX.Client.Shell.exe in two file versions for install/update runs:
# stubs/client/out/1.0.0.0/ and stubs/client/out/2.0.0.0/, each also as NORVOVEX.Client.Shell.x64.exe.
set -euo pipefail
cd "$(dirname "$0")"
for v in 1.0.0.0 2.0.0.0; do
  rm -rf "out/$v"
  dotnet build -nologo -v q -p:FileVersion=$v -o "out/$v" client.csproj
  cp "out/$v/NORVOVEX.Client.Shell.exe" "out/$v/NORVOVEX.Client.Shell.x64.exe"
done
ls -l out/*
