#!/bin/sh
# Makes the SMTP stand-in's TLS certificate in folder $1: server.pfx (for 127.0.0.1 and localhost),
# signed by a test CA made for it (ca.crt), and has Mono trust that CA for the current user: Mono's
# TLS (BTLS) reads trusted roots from ~/.config/.mono/new-certs/Trust, one PEM file per CA named
# by its subject hash. The CA's private key is deleted once it has signed, so nothing else can be
# signed by the CA that is trusted. Does nothing when $1/server.pfx is there already.
set -e
dir=${1:?usage: make-cert.sh <folder>}
[ -f "$dir/server.pfx" ] && exit 0
mkdir -p "$dir"
cd "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 \
    -subj "/CN=EvdaRex stand-in mail CA $(date +%s%N)" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=127.0.0.1" 2>/dev/null
# Mono checks the host name against the DNS names only, so 127.0.0.1 is given as one too.
printf 'subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 3650 -extfile server.ext 2>/dev/null
# Mono reads only the older PKCS#12 encryption.
openssl pkcs12 -export -out server.pfx -inkey server.key -in server.crt -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
rm -f ca.key ca.srl server.csr server.ext server.key
trust="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/new-certs/Trust"
mkdir -p "$trust"
cp ca.crt "$trust/$(openssl x509 -hash -noout -in ca.crt).0"
