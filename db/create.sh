#!/bin/bash
# Drops and recreates database $1 as user postgres, then loads schema.sql from this folder.
set -e
export PGPASSWORD=${PGPASSWORD:-postgres}
PSQL="psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U postgres"
$PSQL -d postgres -c "DROP DATABASE IF EXISTS \"$1\"" -c "CREATE DATABASE \"$1\""
$PSQL -d "$1" -f "$(dirname "$0")/schema.sql"
