#!/usr/bin/env bash
# Starts the stand-in for the tax portal (Program.cs, data in portal.json) and points this
# machine at it: a self-signed certificate for the portal's three names, trusted for Mono, the
# names in /etc/hosts for 127.0.0.1, and the stand-in (re)started in the background on port 443.
# Each certificate gets its own subject (OU), so that one left in Mono's store by an earlier clone
# is never taken for it.
set -euo pipefail
cd "$(dirname "$0")"
nomes="www.acesso.gov.pt faturas.portaldasfinancas.gov.pt irs.portaldasfinancas.gov.pt"

if [ ! -f certs/portal.crt ]; then
  mkdir -p certs
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=www.acesso.gov.pt/OU=$(date +%s%N)" \
    -addext "subjectAltName=DNS:${nomes// /,DNS:}" -keyout certs/portal.key -out certs/portal.crt 2>/dev/null
fi
if command -v cert-sync >/dev/null; then cert-sync --user certs/portal.crt >/dev/null; fi

for nome in $nomes; do
  grep -qw -- "$nome" /etc/hosts || echo "127.0.0.1 $nome" >> /etc/hosts
done

if [ -f portal.pid ]; then
  pid=$(cat portal.pid)
  kill "$pid" 2>/dev/null || true
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
fi
dotnet build -c Release -o bin/portal --nologo -v q >/dev/null
nohup dotnet bin/portal/Portal.dll > portal.log 2>&1 &
echo $! > portal.pid

for _ in $(seq 60); do
  if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then exit 0; fi
  sleep 1
done
echo "The portal's stand-in did not answer; see stubs/portal.log" >&2
exit 1
