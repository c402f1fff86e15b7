#!/bin/bash
# Installs from Debian's packages what the build, the tests and the server need, when missing.
packages="mono-complete libmono-microsoft-web-infrastructure1.0-cil mono-fastcgi-server4 nginx-light sqlite3 libgdiplus python3-aiosmtpd openssl"
missing=""
for p in $packages; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
export MONO_IOMAP=all
if [ ! -f src/Scripts/jquery.signalR.min.js ]; then
    npm install --no-audit --no-fund
    mkdir -p src/Scripts
    cp node_modules/jquery/dist/jquery.min.js node_modules/signalr/jquery.signalR.min.js src/Scripts/
fi
