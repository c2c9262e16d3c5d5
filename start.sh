#!/usr/bin/env bash
# Starts the samples site on http://127.0.0.1:$PORT/GarbeRexNETProSamples/ and the MVC example on
# http://127.0.0.1:$PORT/GarbeRexNETMvcExample/ : fastcgi-mono-server4 behind nginx, both on
# 127.0.0.1 only, in the foreground.
# Files the samples write to C:\Temp\ land in ./run/C:/Temp/ (MONO_IOMAP=all).
set -eu
cd "$(dirname "$0")"
top=$PWD
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9090}
run=$top/run
mkdir -p "$run/C:/Temp/GarbeRexTemp" "$run/nginx"
# The DownloadBlob sample's database (see stubs/OleDb.cs), where the sample names it.
db="$run/C:/Program Files/Pridano/GarbeRex.NET Professional/NET1/Samples"
[ -f "$db/GARBEREX.mdb" ] || { mkdir -p "$db" && cp stubs/GARBEREX.mdb "$db/"; }
dotnet build GarbeRexNET.slnx -nologo -v q

cat > "$run/nginx/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log off;
    client_max_body_size 100m;
    client_body_temp_path $run/nginx/body;
    fastcgi_temp_path $run/nginx/fastcgi;
    server {
        listen 127.0.0.1:$PORT;
        root $top/GarbeRexNETSamples/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF

pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 0' INT TERM

(cd "$run" && MONO_IOMAP=all exec fastcgi-mono-server4 \
    /applications=/GarbeRexNETProSamples:"$top/GarbeRexNETSamples/src",/GarbeRexNETMvcExample:"$top/GarbeRexNETMvc/example" \
    /socket=tcp:127.0.0.1:$FCGI_PORT) &
pids+=($!)
nginx -c "$run/nginx/nginx.conf" &
pids+=($!)

echo "Samples: http://127.0.0.1:$PORT/GarbeRexNETProSamples/"
echo "MVC example: http://127.0.0.1:$PORT/GarbeRexNETMvcExample/"
wait -n
