#!/usr/bin/env bash
# Starts the Web API on http://127.0.0.1:8080: PostgreSQL and vsftpd, then Mono's FastCGI server behind nginx.
set -e
cd "$(dirname "$0")/.."
bash deploy/services.sh nornero
dotnet build src -v q -nologo
run=/tmp/nornero-web
mkdir -p $run
pkill -f "fastcgi-mono-server4.exe /applications=/:" && sleep 1 || true
[ -f $run/nginx.pid ] && nginx -p $run -c $run/nginx.conf -s stop 2>/dev/null || true
nohup fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 > $run/fastcgi.log 2>&1 &
cat > $run/nginx.conf <<CONF
pid nginx.pid;
error_log error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $PWD/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -p $run -c $run/nginx.conf
for i in $(seq 90); do [ "$(curl -s -o /dev/null -w "%{http_code}" http://127.0.0.1:8080/)" = 502 ] || break; sleep 1; done
echo "serving http://127.0.0.1:8080/api/ (logs in $run)"
