#!/usr/bin/env bash
# Starts what the program needs on this machine: PostgreSQL with the database $1 (the SQL Server stand-in puts the
# schema into it) and vsftpd with its photo folder LocalUser/nornero. When $2 is "fresh", both start out empty.
set -e
here=$(cd "$(dirname "$0")" && pwd)
pg_ctlcluster "$(ls /etc/postgresql | tail -n 1)" main start 2>/dev/null || true
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'"
[ "$2" = fresh ] && runuser -u postgres -- dropdb --if-exists "$1"
runuser -u postgres -- psql -lqtA | grep -q "^$1|" || runuser -u postgres -- createdb "$1"
ftp=/tmp/nornero-ftp
[ "$2" = fresh ] && rm -rf $ftp/LocalUser
mkdir -p $ftp/LocalUser/nornero /tmp/nornero-ftp-chroot
chmod 555 $ftp
chown ftp:ftp $ftp/LocalUser/nornero
(echo >/dev/tcp/127.0.0.1/2121) 2>/dev/null || vsftpd "$here/vsftpd.conf" -oanon_root=$ftp -osecure_chroot_dir=/tmp/nornero-ftp-chroot
