#!/usr/bin/env bash
# Stand-in for Active Directory: starts slapd from Debian on loopback with the small AD-like
# schema (ad.schema) and the sample directory (sample.ldif), and creates the local Unix
# accounts the sample users sign in as (root is the administrator; alice is in mailauditors,
# the all-access group; bob is plain).
# Usage: start.sh [port] [run folder]   (defaults: 3890, /tmp/landetro-directory)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-3890}
run=${2:-/tmp/landetro-directory}
getent group mailauditors >/dev/null || groupadd mailauditors
for u in alice bob; do id "$u" >/dev/null 2>&1 || useradd -M "$u"; done
usermod -a -G mailauditors alice
if [ -f "$run/slapd.pid" ]; then
	pid=$(cat "$run/slapd.pid")
	kill "$pid" 2>/dev/null || true
	while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
fi
rm -rf "$run"; mkdir -p "$run/data"
cat > "$run/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
pidfile $run/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=com"
rootdn "cn=admin,dc=example,dc=com"
directory $run/data
access to * by * read
CONF
sed "s/@HOST@/$(hostname)/g" "$here/sample.ldif" | slapadd -q -f "$run/slapd.conf"
slapd -f "$run/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in $(seq 50); do ldapsearch -x -H "ldap://127.0.0.1:$port" -b dc=example,dc=com -s base >/dev/null 2>&1 && exit 0; sleep 0.1; done
echo "slapd did not answer on port $port" >&2; exit 1
