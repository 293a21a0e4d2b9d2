#!/bin/sh
# Setup for the https help server stand-in (helpserver.py --cert/--key): makes a self-signed certificate for the host
# name localhost in stubs/helpserver/bin/ (cert.pem, key.pem; made here, never committed) and makes Mono trust it.
# Mono's trust store keeps one file per subject, so every checkout on a machine shares one certificate (JALDEMEX_CERT_DIR).
set -e
dir="$(dirname "$0")/bin"
shared="${JALDEMEX_CERT_DIR:-/var/lib/jaldemex-helpserver}"
mkdir -p "$dir" "$shared"
if [ ! -f "$shared/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
        -keyout "$shared/key.pem" -out "$shared/cert.pem" 2>/dev/null
fi
cp "$shared/cert.pem" "$shared/key.pem" "$dir/"
cert-sync --user "$dir/cert.pem" >/dev/null
