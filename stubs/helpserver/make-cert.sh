#!/bin/sh
# Setup for the https help server stand-in (helpserver.py --cert/--key): makes a self-signed certificate for the host
# name localhost in stubs/helpserver/bin/ (cert.pem, key.pem; made here, never committed) and makes Mono trust it.
set -e
dir="$(dirname "$0")/bin"
mkdir -p "$dir"
if [ ! -f "$dir/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
        -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
cert-sync --user "$dir/cert.pem" >/dev/null
