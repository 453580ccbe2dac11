#!/bin/bash
# Builds the site and starts it on 127.0.0.1: MariaDB (database, user and schema created where missing), the local
# SMTP server, the Active Directory stand-in's directory file, fastcgi-mono-server4 and nginx.
# "start.sh stop" stops what it started. The tests set PWC_RUN, PWC_PORT, PWC_SMTP_PORT and PWC_DB, and PWC_COPY=1
# to serve a copy of the site folder.
set -e
root=$(cd "$(dirname "$0")" && pwd)
site=$root/src/PasswordChangerWEB
run=${PWC_RUN:-$root/run}
port=${PWC_PORT:-8080}
smtp=${PWC_SMTP_PORT:-2525}
db=${PWC_DB:-passwordchanger}
mkdir -p "$run"
run=$(cd "$run" && pwd)

for pidfile in "$run"/*.pid; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
done
[ "$1" = stop ] && exit 0

dotnet build "$site/PasswordChangerWEB.csproj" -nologo -v q
if [ "$PWC_COPY" = 1 ]; then
    rm -rf "$run/site"
    cp -r "$site" "$run/site"
    site=$run/site
    sed -i -e "s/\"SmtpPort\" value=\"[0-9]*\"/\"SmtpPort\" value=\"$smtp\"/" -e "s/Initial Catalog=[^;]*;/Initial Catalog=$db;/" -e "s#\"SiteURL\" value=\"[^\"]*\"#\"SiteURL\" value=\"http://127.0.0.1:$port\"#" "$site/Web.config"
fi

# Database, its user and the schema
service mariadb status >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS \`$db\`; CREATE USER IF NOT EXISTS 'pwc'@'localhost' IDENTIFIED BY 'Pwc#Database1'; GRANT ALL ON \`$db\`.* TO 'pwc'@'localhost';"
mariadb "$db" < "$root/src/PasswordChanger/PWCUser.sql"

# The directory that the Active Directory stand-in works on
[ -f "$run/directory.txt" ] || sed "s/@TODAY@/$(date +%FT%T)/g" "$root/stubs/AccountManagement/directory.txt" > "$run/directory.txt"

# Mail is kept in the Maildir folder $run/mail
setsid /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$smtp" -c aiosmtpd.handlers.Mailbox "$run/mail" > "$run/smtp.log" 2>&1 &
echo $! > "$run/smtp.pid"

PWC_DIRECTORY=$run/directory.txt setsid fastcgi-mono-server4 "/applications=/:$site" "/socket=tcp:127.0.0.1:$((port + 1000))" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

mkdir -p "$run/nginx"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/nginx;
    fastcgi_temp_path $run/nginx;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:$((port + 1000));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf"

# The first request compiles the pages
for i in $(seq 1 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/Login.aspx" && break
    [ "$i" = 120 ] && { echo "The site did not answer; see $run/fastcgi.log" >&2; exit 1; }
    sleep 1
done
echo "PasswordChanger: http://127.0.0.1:$port/Login.aspx"
