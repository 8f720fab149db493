#!/bin/bash
# Stands in for the app's SQL Server: installs MariaDB if missing, starts it on this machine
# with lower_case_table_names=1, creates database milevan and user milevan/milevan, and
# loads MILEVAN/db/MILEVAN.sql when the database is new, or with --reset (dropping the old
# schema and its rows first). Run as root:
#   bash stubs/mariadb.sh [--reset]
set -e
cd "$(dirname "$0")/.."
if [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null 2>&1
fi
printf '[mysqld]\nlower_case_table_names=1\nmax_allowed_packet=256M\n' > /etc/mysql/mariadb.conf.d/90-milevan.cnf
if mariadb-admin ping >/dev/null 2>&1 && [ "$(mariadb -N -e 'select @@lower_case_table_names')" != 1 ]; then
  mariadb-admin shutdown
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  install -d -o mysql -g mysql /run/mysqld
  nohup mysqld_safe >/dev/null 2>&1 &
  for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
if [ "${1:-}" = --reset ] || ! mariadb -e 'use milevan' 2>/dev/null; then
mariadb <<'SQL'
DROP DATABASE IF EXISTS milevan;
CREATE DATABASE milevan CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'milevan'@'localhost' IDENTIFIED BY 'milevan';
CREATE USER IF NOT EXISTS 'milevan'@'127.0.0.1' IDENTIFIED BY 'milevan';
GRANT ALL ON milevan.* TO 'milevan'@'localhost', 'milevan'@'127.0.0.1';
SQL
mariadb milevan < MILEVAN/db/MILEVAN.sql
fi
