#!/bin/bash
# Stops a part started by scripts/start.sh: sql | smtp | ldap | service | web.
. "$(dirname "$0")/env.sh"
case "$1" in
service)
    [ -f "$RUN/service.lock" ] && kill -TERM "$(cat "$RUN/service.lock")" ;;
sql|smtp|ldap)
    [ -f "$RUN/$1.pid" ] && kill "$(cat "$RUN/$1.pid")" && rm -f "$RUN/$1.pid" ;;
web)
    for p in nginx fastcgi; do [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" && rm -f "$RUN/$p.pid"; done ;;
*)
    echo "usage: scripts/stop.sh sql|smtp|ldap|service|web"; exit 2 ;;
esac
