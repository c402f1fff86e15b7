#!/bin/bash
# Stops what start.sh started.
cd "$(dirname "$0")"
[ -f .run/nginx.pid ] && kill "$(cat .run/nginx.pid)" 2>/dev/null
[ -f .run/fastcgi.pid ] && kill "$(cat .run/fastcgi.pid)" 2>/dev/null
rm -f .run/nginx.pid .run/fastcgi.pid
