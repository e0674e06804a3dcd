#!/bin/bash
# Builds the C stand-ins of stubs/ (gcc), then the solution; the stand-ins are copied beside LogReader.dll.
set -eo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/mpr/libmpr.so stubs/mpr/mpr.c
gcc -shared -fPIC -O2 -o stubs/MetaInfoDDC/libMetaInfoDDC.so stubs/MetaInfoDDC/MetaInfoDDC.c
dotnet build Security.sln -nologo -v q
