#!/usr/bin/env bash
# Starts QuadeVan at http://127.0.0.1:8080/ : installs what is missing (apt), starts PostgreSQL, creates the
# databases from db/ when missing, builds, then runs fastcgi-mono-server4 (127.0.0.1:9000) behind nginx.
#   ./start.sh        start (or restart)
#   ./start.sh stop   stop the web servers and PostgreSQL
set -euo pipefail
cd "$(dirname "$0")"
root="$PWD"
run="$root/.run"

stop() {
  [ -f "$run/nginx.conf" ] && nginx -c "$run/nginx.conf" -p "$run" -s stop 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run/fastcgi.pid"
}

if [ "${1:-}" = stop ]; then stop; db/pg.sh down; exit 0; fi

if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null \
   || [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light postgresql-15 >/dev/null
fi

db/pg.sh up
db/pg.sh ensure quadevan
db/pg.sh ensure softland softland
dotnet build src/QuadeVan.csproj -nologo -v q

stop
mkdir -p "$run/tmp"
cat > "$run/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    uwsgi_temp_path $run/tmp/uwsgi;
    scgi_temp_path $run/tmp/scgi;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nohup fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf" -p "$run"

for _ in $(seq 1 120); do
  case "$(curl -s -o /dev/null -m 120 -w '%{http_code}' http://127.0.0.1:8080/Account/Login)" in 200|302) break ;; esac
  sleep 1
done
echo "QuadeVan: http://127.0.0.1:8080/  (user admin, password Admin.2026; ./start.sh stop to stop)"
