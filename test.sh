#!/usr/bin/env bash
# Builds the solution and runs every test project. Installs what the tests need when missing.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet test Backend.sln "$@"
