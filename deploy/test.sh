#!/usr/bin/env bash
# Builds and runs the tests: PostgreSQL with an empty nornero_test database, and vsftpd, first.
set -e
cd "$(dirname "$0")/.."
bash deploy/services.sh nornero_test fresh
dotnet test tests
