#!/usr/bin/env bash
# Installs MariaDB where it is missing, starts it on 127.0.0.1 where it isn't running, and makes
# the database named by $1 with the user jalnevia (password jalnevia) allowed on it.
set -euo pipefail
if ! command -v mysqld_safe >/dev/null; then
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "create database if not exists \`$1\`; create user if not exists 'jalnevia'@'%' identified by 'jalnevia'; grant all on \`$1\`.* to 'jalnevia'@'%';"
