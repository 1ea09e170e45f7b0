#!/usr/bin/env bash
# Installs what the build, the tests and the stand-ins need on a clean Debian machine (as root),
# and makes and trusts the certificate of the API stand-in.
set -e
here=$(cd "$(dirname "$0")" && pwd)
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v openssl >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth ca-certificates-mono libsqlite3-0 openssl python3
fi
if [ ! -f /usr/local/share/ca-certificates/o365-api-stand-in.crt ] || [ ! -f "$here/cert/localhost.pem" ]; then
    mkdir -p "$here/cert"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -keyout "$here/cert/localhost.key" -out "$here/cert/localhost.pem" 2>/dev/null
    cp "$here/cert/localhost.pem" /usr/local/share/ca-certificates/o365-api-stand-in.crt
    update-ca-certificates >/dev/null
fi
