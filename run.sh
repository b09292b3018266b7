#!/usr/bin/env bash
# Builds MVCSample and serves it on http://127.0.0.1:8080 (nginx in front of Mono's FastCGI server),
# with the captcha stand-in of stubs/recaptcha on http://127.0.0.1:8081.
# Usage: ./run.sh start | stop | test
set -e
cd "$(dirname "$0")"
root=$PWD run=$PWD/obj/run
mkdir -p "$run"

serve() { # port, application root, name
  setsid fastcgi-mono-server4 /applications=/:"$2" /socket=tcp:127.0.0.1:$1 >"$run/$3.log" 2>&1 &
  echo $! >"$run/$3.pid"
}
stop() {
  for name in "$@"; do [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null; rm -f "$run/$name.pid"; done
  return 0
}
start() {
  dotnet build -nologo -v q MVCSample.csproj
  [ -f App_Data/Employee.db ] || sqlite3 App_Data/Employee.db <App_Data/EmpRegistration.sql
  cat >"$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log $run/nginx.log;
events {}
http {
  access_log off; client_body_temp_path $run; fastcgi_temp_path $run;
  include /etc/nginx/mime.types;
  server { listen 127.0.0.1:8080; root $root;
    location / { include /etc/nginx/fastcgi.conf; fastcgi_pass 127.0.0.1:9000; } }
  server { listen 127.0.0.1:8081; root $root/stubs/recaptcha;
    location ~ \.ashx\$ { include /etc/nginx/fastcgi.conf; fastcgi_pass 127.0.0.1:9001; } }
}
CONF
  serve 9000 "$root" app
  serve 9001 "$root/stubs/recaptcha" captcha
  nginx -c "$run/nginx.conf" >/dev/null 2>&1 &
  for i in $(seq 180); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Home/Index && curl -sf -o /dev/null http://127.0.0.1:8081/siteverify.ashx && return
    sleep 1
  done
  echo "the host did not answer; see $run/*.log" >&2; exit 1
}

case "$1" in
  start) start; echo "serving http://127.0.0.1:8080/" ;;
  stop) stop app captcha nginx ;;
  test)
    trap 'stop app captcha nginx' EXIT
    start
    dotnet test tests --filter 'FullyQualifiedName!~CaptchaDown'
    stop captcha
    dotnet test tests --no-build --filter 'FullyQualifiedName~CaptchaDown' ;;
  *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
