#!/bin/bash
# Installs with apt what JallaNix SRSync needs (where missing), then starts MariaDB with both
# schemas, the SMTP server (aiosmtpd, one file a message) and the HTTP stand-ins of stubs/hosts.py.
set -e
cd "$(dirname "$0")/.."
PACOTES="mono-complete mariadb-server xvfb xauth fonts-liberation2 python3-aiosmtpd poppler-utils"
if ! dpkg -s $PACOTES > /dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACOTES > /dev/null
fi
DADOS=/tmp/srsync
mkdir -p $DADOS/stubs $DADOS/correio/new $DADOS/correio/cur $DADOS/correio/tmp $DADOS/www
if ! mysqladmin ping > /dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (setsid mysqld_safe > /dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping > /dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS jallanix CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS laundryos CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'jallanix'@'localhost' IDENTIFIED BY 'jallanix';
GRANT ALL ON jallanix.* TO 'jallanix'@'localhost';
GRANT ALL ON laundryos.* TO 'jallanix'@'localhost';"
mysql jallanix < sql/jallanix.sql
mysql laundryos < sql/laundryos.sql
pgrep -f "aiosmtpd -n -l localhost:2525" > /dev/null ||
    (setsid /usr/bin/python3 -m aiosmtpd -n -l localhost:2525 -c aiosmtpd.handlers.Mailbox $DADOS/correio > /dev/null 2>&1 &)
pgrep -f "stubs/hosts.py" > /dev/null ||
    (setsid /usr/bin/python3 stubs/hosts.py $DADOS/stubs > /dev/null 2>&1 &)
for i in $(seq 20); do
    (echo > /dev/tcp/127.0.0.1/80) 2> /dev/null && (echo > /dev/tcp/127.0.0.1/2525) 2> /dev/null && exit 0
    sleep 0.5
done
echo "stand-ins did not start" >&2
exit 1
