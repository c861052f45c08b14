#!/bin/bash
# Stand-in setup for the university web server's addresses: run once per machine as root (idempotent).
# Makes a local CA and a server certificate for the university host names, trusts the CA,
# and points those host names at 127.0.0.1 so the stand-in server (stubs/Server) answers them.
set -e
D=/var/lib/ralvoria-stub
HOSTS="erpmc.campus.example erpkc.campus.example erpfc.campus.example erpac.campus.example portal.campus.example portal.example"
command -v openssl >/dev/null && command -v update-ca-certificates >/dev/null ||
  { apt-get update && apt-get install -y openssl ca-certificates; }
mkdir -p "$D"
cd "$D"
if [ ! -f ca.key ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Ralvoria Stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout ca.key -out ca.crt
fi
if [ ! -f server.pfx ]; then
  SAN="DNS:localhost,IP:127.0.0.1"
  for h in $HOSTS; do SAN="$SAN,DNS:$h"; done
  openssl req -newkey rsa:2048 -nodes -subj "/CN=erpmc.campus.example" -keyout server.key -out server.csr
  printf "subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n" "$SAN" > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -extfile server.ext -out server.crt
  openssl pkcs12 -export -inkey server.key -in server.crt -certfile ca.crt -passout pass: -out server.pfx
  chmod 644 server.pfx
fi
if ! cmp -s ca.crt /usr/local/share/ca-certificates/ralvoria-stub-ca.crt; then
  cp ca.crt /usr/local/share/ca-certificates/ralvoria-stub-ca.crt
  update-ca-certificates
fi
grep -q "ralvoria-stub" /etc/hosts || echo "127.0.0.1 $HOSTS # ralvoria-stub" >> /etc/hosts
