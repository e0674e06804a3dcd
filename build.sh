#!/bin/bash
# Builds the solution and the C stand-ins of stubs/ (gcc), and places them beside LogReader.dll.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Security.sln -nologo -v q
