#!/usr/bin/env bash
# Starts the page as ./start.sh does, runs the tests against it, stops it and exits with their result.
cd "$(dirname "$0")" && exec ./start.sh dotnet test tests -nologo
