#!/usr/bin/env bash
# Builds, lays the site out in web/ and runs it on 127.0.0.1:$PORT (default 8080):
# fastcgi-mono-server4 behind nginx, in the foreground; Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-$((PORT + 1))}"
RUN="$PWD/.run"

dotnet build example/VALRELIO.Example.csproj -c Release -o .build -nologo -v q
mkdir -p web/bin web/Biz/modules "$RUN"
cp .build/VALRELIO.Runtime.WebUI.dll .build/VALRELIO.Runtime.dll .build/Newtonsoft.Json.dll web/bin/
cp .build/VALRELIO.Example.dll web/Biz/modules/

cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PORT;
    root $PWD/web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$PWD/web" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
FASTCGI_PID=$!
nginx -c "$RUN/nginx.conf" &
NGINX_PID=$!
trap 'kill $NGINX_PID $FASTCGI_PID 2>/dev/null; wait' EXIT INT TERM
echo "Site on http://127.0.0.1:$PORT/ (report: /common/Diagnostics/report.ashx)"
wait -n
