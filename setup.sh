#!/usr/bin/env bash
# Installs Mono and MariaDB, starts MariaDB on 127.0.0.1:3306 when none answers there,
# and creates the database, user and schema that App.config's ConnectionString names. Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")"
SCHEMA=src/Private_LIMS/ws_AutoSMSService/autososmsservice/AutoSMSService/schema.sql
DATADIR=/var/lib/autosms-mariadb

missing=""
for p in mono-devel mono-4.0-service mariadb-server; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

if ! mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    [ -d "$DATADIR/mysql" ] || mariadb-install-db --user=mysql --datadir="$DATADIR" >/dev/null
    nohup mariadbd --user=mysql --datadir="$DATADIR" --socket=/run/mysqld/mysqld.sock \
        --port=3306 --bind-address=127.0.0.1 >"$DATADIR.log" 2>&1 &
    for i in $(seq 60); do
        mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

mariadb -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS autosms;
CREATE USER IF NOT EXISTS 'autosms'@'localhost' IDENTIFIED BY 'autosms';
CREATE USER IF NOT EXISTS 'autosms'@'127.0.0.1' IDENTIFIED BY 'autosms';
GRANT ALL ON autosms.* TO 'autosms'@'localhost';
GRANT ALL ON autosms.* TO 'autosms'@'127.0.0.1';
SQL
mariadb -u root autosms <"$SCHEMA"
