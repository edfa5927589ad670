#!/usr/bin/env bash
# Serves the site folder $1 (default: this folder) on 127.0.0.1:$2 (default 8080): Mono's ASP.NET
# through fastcgi-mono-server4 behind nginx. With "stop" as $3 it stops them again.
set -euo pipefail
root=$(cd "${1:-$(dirname "$0")}" && pwd)
port=${2:-8080}
run=/tmp/jalnevia-web-$port
mkdir -p "$run"
if [ "${3:-}" = stop ]; then
  nginx -c "$run/nginx.conf" -s stop || true
  kill "$(cat "$run/fastcgi.pid")" || true
  exit 0
fi
cat > "$run/nginx.conf" <<EOF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$port;
        root $root;
        index Index.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((port + 1000));
        }
    }
}
EOF
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$((port + 1000)) > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
