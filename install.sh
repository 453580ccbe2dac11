#!/bin/bash
# Installs the Debian packages that the site and its tests need, skipping what is already installed.
set -e
packages="mono-devel mono-fastcgi-server4 nginx-light mariadb-server python3-aiosmtpd"
missing=""
for p in $packages; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi
