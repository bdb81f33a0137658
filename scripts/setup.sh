#!/usr/bin/env bash
# Installs what InterfazCOT needs on this machine, starts MariaDB and the ARBA and mail
# stand-ins, and makes the folders of the sample params row (/var/tmp/interfazcot).
set -e
cd "$(dirname "$0")/.."
missing=""
for package in mono-complete mariadb-server xvfb xauth python3-aiosmtpd openssl; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS cot;
          CREATE USER IF NOT EXISTS 'cot'@'localhost' IDENTIFIED BY 'cotpass';
          GRANT ALL ON cot.* TO 'cot'@'localhost';"

run=/var/tmp/interfazcot
mkdir -p $run/Archivos/Resultados
if [ ! -f $run/smtp.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -keyout $run/smtp.key -out $run/smtp.crt 2>/dev/null
fi
cert-sync --user $run/smtp.crt >/dev/null

listening() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
if ! listening 8089; then
    nohup python3 stubs/arba/arba_stub.py 8089 >$run/arba.log 2>&1 &
fi
if ! listening 8025; then
    nohup /usr/bin/python3 stubs/smtp/smtp_stub.py $run/maildir $run/smtp.crt $run/smtp.key 8025 >$run/smtp.log 2>&1 &
fi
for i in $(seq 50); do listening 8089 && listening 8025 && exit 0; sleep 0.2; done
echo "the ARBA or mail stand-in did not start: see $run/arba.log, $run/smtp.log" >&2
exit 1
