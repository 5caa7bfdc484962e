#!/usr/bin/env bash
# Builds the solution and runs every test project. Installs what the tests need when missing.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
# Part 007 and its tests are .NET Framework code, run under Mono.
if ! command -v mono > /dev/null; then
  if [ "$(id -u)" = 0 ]; then SUDO=""; else SUDO="sudo"; fi
  $SUDO apt-get update -q
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q mono-complete
fi
# The storage tests' S3 server (npm package s3rver).
if [ ! -d tests/s3/node_modules/s3rver ]; then
  (cd tests/s3 && npm ci --no-audit --no-fund --loglevel=error)
fi
dotnet test Backend.sln "$@"
