#!/usr/bin/env bash
# Starts the archiver on loopback for a try: the SQL Server and directory stand-ins, the
# attendant under mono-service (its remoting plug-in serves the directory look-ups), the journal
# database with sample mail, and the web viewer on nginx + fastcgi-mono-server4 at
# http://127.0.0.1:8080/ (sign in as root, alice or bob; any password).
# "start.sh stop" stops everything it started; "start.sh --no-build" skips the build.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=/tmp/landetro
web=$root/LANDETRO.Journaling.ASPNET/src
attendant=$root/LANDETRO.Journaling.Attendant/bin/Debug

stop() {
	for f in "$run/nginx.pid" "$run/fastcgi.pid" "$run/sqlserver.pid" "$run/attendant.lock" /tmp/landetro-directory/slapd.pid; do
		[ -f "$f" ] || continue
		pid=$(cat "$f")
		kill "$pid" 2>/dev/null || true
		while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
		rm -f "$f"
	done
}
stop
[ "${1:-}" = "stop" ] && exit 0
mkdir -p "$run"
[ "${1:-}" = "--no-build" ] || dotnet build "$root/LANDETROJournaling.slnx" -nologo -v q

"$root/stubs/Directory/start.sh"
(cd "$run" && exec mono "$root/stubs/SqlServer/bin/Debug/SqlServerStandIn.exe" > "$run/sqlserver.log" 2>&1) &
echo $! > "$run/sqlserver.pid"
rm -f "$run/attendant.lock"
mono-service -l:"$run/attendant.lock" -d:"$attendant" LANDETRO.Journaling.Attendant.exe
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
mono "$root/examples/SampleMail/bin/Debug/SampleMailExample.exe" "$web/bin/Settings/config.mdb"

# fastcgi-mono-server4 runs from a copy whose .config keeps the .NET 1.x policy for exceptions in
# finalizers (Mono's OleDb stubs throw from Dispose); otherwise one try of the Access back end
# would end the whole web host.
cp /usr/lib/mono/4.5/fastcgi-mono-server4.exe "$run/"
printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration>\n\t<dllmap dll="fpm_helper" target="libfpm_helper.so"/>\n\t<runtime><legacyUnhandledExceptionPolicy enabled="1"/></runtime>\n</configuration>\n' > "$run/fastcgi-mono-server4.exe.config"
(cd "$web" && exec mono "$run/fastcgi-mono-server4.exe" /applications=/:"$web" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1) &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
	include /etc/nginx/mime.types;
	access_log $run/nginx-access.log;
	client_body_temp_path $run;
	fastcgi_temp_path $run;
	server {
		listen 127.0.0.1:8080;
		root $web;
		rewrite ^/$ /browse.aspx last;
		rewrite ^(/(?i)administration)$ \$1/ redirect;
		rewrite ^/(?i)administration/$ /Administration/default.aspx last;
		location ~* \.(css|gif)$ { }
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
CONF
nginx -c "$run/nginx.conf"
for i in $(seq 120); do curl -sf -o /dev/null -u root:x "http://127.0.0.1:8080/error.aspx?stat=404" && break; sleep 0.5; done
echo "Mail archiver running at http://127.0.0.1:8080/"
