#!/bin/bash
# Builds the product and runs the tests on a new Linux machine: installs and starts what the tests need
# (PostgreSQL, MariaDB, unixODBC with psqlODBC, the moto S3 server) on this machine only.
set -e
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
if ! command -v pg_ctlcluster >/dev/null || ! command -v mariadbd >/dev/null || [ ! -e /usr/lib/x86_64-linux-gnu/odbc/psqlodbcw.so -a ! -e /usr/lib/aarch64-linux-gnu/odbc/psqlodbcw.so ]; then
  apt-get update -qq
  apt-get install -y -qq postgresql mariadb-server unixodbc odbc-postgresql >/dev/null
fi
# psqlODBC also registered under the Redshift driver names (stubs/Redshift)
odbcinst -i -d -f stubs/Redshift/odbcinst.ini >/dev/null
# PostgreSQL on 127.0.0.1:5432, user postgres / postgres
PGV=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$PGV" main status >/dev/null 2>&1 || pg_ctlcluster "$PGV" main start
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null
# MariaDB on 127.0.0.1:3306, user vallaza / vallaza
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mariadbd-safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for i in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE USER IF NOT EXISTS 'vallaza'@'%' IDENTIFIED BY 'vallaza'; GRANT ALL ON *.* TO 'vallaza'@'%'; FLUSH PRIVILEGES;"
# moto S3 server on 127.0.0.1:5000 (the stand-in for AWS S3; moto is on these machines)
S3UP="import urllib.request; urllib.request.urlopen('http://127.0.0.1:5000/')"
if ! python3 -c "$S3UP" 2>/dev/null; then
  (python3 -m moto.server -H 127.0.0.1 -p 5000 >/dev/null 2>&1 &)
  for i in $(seq 30); do python3 -c "$S3UP" 2>/dev/null && break; sleep 1; done
fi
export VALLAZA_S3="http://127.0.0.1:5000"
export VALLAZA_PG="Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres"
export VALLAZA_MYSQL="Server=127.0.0.1;Port=3306;User Id=vallaza;Password=vallaza"
dotnet test VallaZa.SQLStudio.slnx
