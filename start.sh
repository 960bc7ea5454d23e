#!/usr/bin/env bash
# Builds the service and serves it on http://127.0.0.1:8089/MailServiceInshore.svc
# (nginx in front of Mono's fastcgi-mono-server4), with the Mailgun stand-in (stubs/MailGun)
# on http://127.0.0.1:8025, which keeps the mails in run/outbox.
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
dotnet build stubs/MailGun -nologo -v q
key=$(sed -n 's/.*key="APiKey" value="\([^"]*\)".*/\1/p' src/Web.config)
dotnet stubs/MailGun/bin/Debug/net10.0/MailGun.dll --urls http://127.0.0.1:8025 --key "$key" --outbox run/outbox > run/mailgun.log 2>&1 &
echo $! > run/mailgun.pid
(cd src && exec fastcgi-mono-server4 --applications=/:. --socket=tcp:127.0.0.1:9089 > ../run/fastcgi.log 2>&1) &
echo $! > run/fastcgi.pid
nginx -p "$PWD/" -c host/nginx.conf -e run/nginx-error.log
url=http://127.0.0.1:8089/MailServiceInshore.svc
up() { curl -s -o /dev/null http://127.0.0.1:8025 && curl -sf -o /dev/null $url; }
for i in $(seq 60); do up && break; sleep 1; done
up || { echo "the service did not answer: see run/"; stop; exit 1; }
echo "serving $url/ (UploadCV, UploadCoverLetter, SendEmailFromMailGunServer, SendEmailFromMailGunServerJoin)"
[ "$1" = test ] || exit 0
trap stop EXIT
dotnet test tests
