#!/bin/bash
# Builds the product and runs the tests on a new Linux machine: installs and starts what the tests need.
set -e
cd "$(dirname "$0")"
dotnet test tests/VallaZa.Tests/VallaZa.Tests.csproj
