#!/bin/bash
# Builds the solution and runs all the tests under Mono, with an X display for Windows Forms.
set -e
cd "$(dirname "$0")/.."
dotnet build HearingSuite.sln
if [ -z "$DISPLAY" ]; then
    Xvfb :99 >/dev/null 2>&1 &
    export DISPLAY=:99
    for i in $(seq 50); do [ -S /tmp/.X11-unix/X99 ] && break; sleep 0.2; done
fi
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/stubs/registry" MONO_EVENTLOG_TYPE="local:$PWD/tests/bin/eventlog"
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll "$@"
