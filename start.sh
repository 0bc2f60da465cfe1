#!/usr/bin/env bash
# Builds dalnevo and starts it on http://127.0.0.1:$PORT/ (fastcgi-mono-server4 behind nginx),
# with the QQ sign-in stand-in (stubs/QqStub) on 127.0.0.1:$QQ (8081).
# `bash start.sh stop` stops all three.
set -e
top=$(cd "$(dirname "$0")" && pwd)
web=$top/dalnevo
run=$top/.run
PORT=${PORT:-8080}
FCGI=${FCGI:-9000}
QQ=${QQ:-8081}

for p in "$run"/*.pid; do
  [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true
  rm -f "$p"
done
[ "$1" = stop ] && exit 0

mkdir -p "$run/tmp"
dotnet build "$web/dalnevo.csproj" -nologo -v q
dotnet build "$top/stubs/QqStub/QqStub.csproj" -nologo -v q
[ -f "$web/App_Data/dalnevo.db" ] || sqlite3 "$web/App_Data/dalnevo.db" < "$web/App_Data/schema.sql"

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PORT;
    root $web;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

nohup fastcgi-mono-server4 /applications=/:"$web"/ /socket=tcp:127.0.0.1:$FCGI > "$run/mono.log" 2>&1 &
echo $! > "$run/mono.pid"
nohup nginx -c "$run/nginx.conf" > /dev/null 2>&1 &
nohup mono "$top/stubs/QqStub/bin/QqStub.exe" http://127.0.0.1:$QQ/ > "$run/qq.log" 2>&1 &
echo $! > "$run/qq.pid"
for i in $(seq 60); do
  [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$PORT/")" != 502 ] && break
  sleep 1
done
echo "dalnevo: http://127.0.0.1:$PORT/"
