#!/usr/bin/env bash
# Builds everything and runs all tests, with the stand-ins that runs need.
set -e
cd "$(dirname "$0")"
stubs/start
export MONO_IOMAP=all DISPLAY=:99
dotnet test LicenseServer.sln
