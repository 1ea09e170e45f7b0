#!/usr/bin/env bash
# Installs what the build, the tests and the stand-ins need on a clean Debian machine (as root),
# and makes and trusts, once per machine, the certificate of the API stand-in.
set -e
packages="mono-complete xvfb xauth ca-certificates-mono libsqlite3-0 openssl python3"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
cert=/usr/local/share/o365-api-stand-in
if [ ! -f "$cert/localhost.pem" ]; then
    mkdir -p "$cert"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -keyout "$cert/localhost.key" -out "$cert/localhost.pem" 2>/dev/null
    cp "$cert/localhost.pem" /usr/local/share/ca-certificates/o365-api-stand-in.crt
    update-ca-certificates >/dev/null 2>&1
    # Mono's own store takes the machine's certificates from here.
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
