#!/bin/bash
# Starts one part in the background: sql | smtp | ldap | service | web.  Stop it with scripts/stop.sh.
. "$(dirname "$0")/env.sh"
case "$1" in
sql)
    mono "$(exe stubs/SqlServer SqlServer.exe)" $SQLPORT "$RUN/sql" "$ROOT/database/schema.sql" > "$RUN/log/sql.out" 2>&1 &
    echo $! > "$RUN/sql.pid"
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$SQLPORT) 2>/dev/null && break; sleep 0.2; done ;;
smtp)
    mkdir -p "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur"
    /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$SMTPPORT -c aiosmtpd.handlers.Mailbox "$RUN/mail" > "$RUN/log/smtp.out" 2>&1 &
    echo $! > "$RUN/smtp.pid" ;;
ldap)
    rm -rf "$RUN/ldap" && mkdir -p "$RUN/ldap/data"
    sed -e "s#@RUN@#$RUN#g" "$ROOT/config/ldap/slapd.conf" > "$RUN/ldap/slapd.conf"
    slapadd -f "$RUN/ldap/slapd.conf" -l "$ROOT/config/ldap/contacts.ldif" > "$RUN/log/ldap.out" 2>&1
    slapd -d 0 -h ldap://127.0.0.1:3389/ -f "$RUN/ldap/slapd.conf" >> "$RUN/log/ldap.out" 2>&1 &
    echo $! > "$RUN/ldap.pid"
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/3389) 2>/dev/null && break; sleep 0.2; done ;;
service)
    mono-service -l:"$RUN/service.lock" -d:"$RUN" "$(exe EvvaNia EvvaNia.exe)" ;;
web)
    mkdir -p "$RUN/nginx"
    sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" -e "s#@WEBPORT@#$WEBPORT#g" -e "s#@FCGIPORT@#$FCGIPORT#g" "$ROOT/config/nginx.conf" > "$RUN/nginx/nginx.conf"
    fastcgi-mono-server4 /applications=/:"$ROOT/VisualGroupsWeb/src" /socket=tcp:127.0.0.1:$FCGIPORT > "$RUN/log/fastcgi.out" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    nginx -p "$RUN/nginx" -c "$RUN/nginx/nginx.conf" -e "$RUN/log/nginx-error.log" > "$RUN/log/nginx.out" 2>&1 &
    echo $! > "$RUN/nginx.pid"
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$FCGIPORT) 2>/dev/null && (echo > /dev/tcp/127.0.0.1/$WEBPORT) 2>/dev/null && break; sleep 0.2; done ;;
*)
    echo "usage: scripts/start.sh sql|smtp|ldap|service|web"; exit 2 ;;
esac
