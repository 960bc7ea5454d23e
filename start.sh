#!/usr/bin/env bash
# Builds the service and serves it on http://127.0.0.1:8089/MailServiceInshore.svc
# (nginx in front of Mono's fastcgi-mono-server4).
#   ./start.sh        build and start
#   ./start.sh stop   stop what it started (the pids in run/)
#   ./start.sh test   build, start, run the tests in tests/, stop
set -e
cd "$(dirname "$0")"
stop() { kill $(cat run/*.pid 2>/dev/null) 2>/dev/null || true; rm -f run/*.pid; }
stop
[ "$1" = stop ] && exit
mkdir -p run
dotnet build src -nologo -v q
(cd src && exec fastcgi-mono-server4 --applications=/:. --socket=tcp:127.0.0.1:9089 > ../run/fastcgi.log 2>&1) &
echo $! > run/fastcgi.pid
nginx -p "$PWD/" -c host/nginx.conf -e run/nginx-error.log
url=http://127.0.0.1:8089/MailServiceInshore.svc
for i in $(seq 60); do curl -sf -o /dev/null $url && break; sleep 1; done
curl -sf -o /dev/null $url || { echo "the service did not answer: see run/"; stop; exit 1; }
echo "serving $url/ (UploadCV, UploadCoverLetter, SendEmailFromMailGunServer, SendEmailFromMailGunServerJoin)"
[ "$1" = test ] || exit 0
trap stop EXIT
dotnet test tests
