#!/bin/bash
# Builds the program, creates its database when missing, and serves it with
# fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080/.
set -e
cd "$(dirname "$0")"
source ./install.sh
root="$(pwd)/src"
run="$(pwd)/.run"
mkdir -p "$run"
dotnet build src/Dorrabex.EvneNo.Web.csproj -nologo -v q
if [ ! -f src/App_Data/EvneNo.db ]; then
    (cd src/bin && csharp -r:System.Data.SQLite.dll -r:SqlServerStandIn.dll \
        -e "SqlServerStandIn.SQLiteConfiguration.CreateDatabase(\"$root/App_Data/EvneNo.db\", \"$root/App_Data/schema.sql\");")
fi
cat > "$run/nginx.conf" <<NGINX
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { }
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    proxy_temp_path $run;
    uwsgi_temp_path $run;
    scgi_temp_path $run;
    server {
        listen 127.0.0.1:8080;
        root $root;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            fastcgi_buffering off;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
NGINX
./stop.sh >/dev/null 2>&1 || true
nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for i in $(seq 1 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Session/CheckSession && break
    sleep 1
done
echo "EvneNo is served on http://127.0.0.1:8080/ (stop it with ./stop.sh)"
