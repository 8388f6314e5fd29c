#!/usr/bin/env bash
# Builds the program and serves it on 127.0.0.1:PORT (default 8080): fastcgi-mono-server4 runs the
# web root, nginx passes the requests to it. Both stay in the foreground; Ctrl-C stops both.
set -e
# The database server (seeded as db-01): MariaDB, installed when missing and started when not
# running, with the panel's login. "./start.sh database" does only this.
if [ ! -x /usr/sbin/mysqld ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mysqladmin ping >/dev/null 2>&1 || /etc/init.d/mariadb start
mysql -e "CREATE USER IF NOT EXISTS 'panel'@'localhost' IDENTIFIED BY 'Panel-Db-1'; GRANT ALL PRIVILEGES ON *.* TO 'panel'@'localhost' WITH GRANT OPTION"
[ "$1" != database ] || exit 0
PORT=${1:-8080}
ROOT="$(cd "$(dirname "$0")" && pwd)"
WEBROOT="$ROOT/BRARENEX.Rush.Api"
RUN="$(mktemp -d)"
dotnet build "$WEBROOT/BRARENEX.Rush.Api.csproj" -nologo -v q
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    map \$content_length \$body_length {
        "" 0;
        default \$content_length;
    }
    server {
        listen 127.0.0.1:$PORT;
        root $WEBROOT;
        location / {
            fastcgi_pass 127.0.0.1:$((PORT + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param CONTENT_LENGTH \$body_length;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:$((PORT + 1)) &
MONO_PID=$!
nginx -c "$RUN/nginx.conf" &
NGINX_PID=$!
trap 'kill $MONO_PID $NGINX_PID 2>/dev/null; wait; rm -rf "$RUN"' INT TERM EXIT
echo "Serving on http://127.0.0.1:$PORT/"
wait
