#!/usr/bin/env bash
# Builds every project of the solution (and the device stand-in in stubs/) and runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
if [ -f stubs/Makefile ]; then make -s -C stubs; fi
dotnet build DeviceMedia.slnx -c Debug -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow "$@"
