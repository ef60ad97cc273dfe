#!/usr/bin/env bash
# Installs MariaDB where it is missing, starts it, creates the evterel database and its user afresh,
# loads db/schema.sql, sets REMOTE_DB_CONNECTION and TASKS_DB_CONNECTION to it and runs the given
# command from the project's root (dotnet test tests when none is given). Run as root.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "DROP DATABASE IF EXISTS evterel; CREATE DATABASE evterel;
    DROP USER IF EXISTS 'evterel'@'localhost'; CREATE USER 'evterel'@'localhost' IDENTIFIED BY 'evterel';
    GRANT ALL ON evterel.* TO 'evterel'@'localhost';"
mariadb evterel < db/schema.sql
export REMOTE_DB_CONNECTION="Server=localhost;Database=evterel;User=evterel;Password=evterel"
export TASKS_DB_CONNECTION="$REMOTE_DB_CONNECTION"
[ $# -gt 0 ] || set -- dotnet test tests
"$@"
