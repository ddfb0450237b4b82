#!/usr/bin/env bash
# Starts a private dovecot IMAP server on 127.0.0.1 for the tests and for trying the IMAP upload:
# its config, certificate (self-signed, made here), passwd-file user and maildir live under a new
# temp folder. Two instances share the mail: one on a plain port without TLS (the program checks a
# STARTTLS certificate against the system's trust, which a made certificate fails) and one SSL from
# the start (Chilkat's path; its certificate is not checked), each on a free high port. Needs
# Debian's dovecot-imapd and openssl. Prints the settings as export lines, so use it as
#     eval "$(bash .ci/dovecot.sh)"
# WELNELIX_IMAP_HOST, _PORT (plain), _SSL_PORT, _USER, _PASSWORD, _MAIL (the user's maildir) and
# _DIR (the servers' folder: stop them with  kill $(cat $WELNELIX_IMAP_DIR/*/master.pid)).
set -e
dir=$(mktemp -d /tmp/welnelix-dovecot.XXXXXX)
user=tester
password=secret
chmod 755 "$dir"
mkdir -p "$dir/plain/state" "$dir/ssl/state" "$dir/mail"

free_port() {
    local p
    for p in $(seq "$1" "$(($1 + 200))"); do
        if ! (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null; then echo "$p"; return; fi
    done
    return 1
}
port=$(free_port 20143)
ssl_port=$(free_port 20993)

# Mail is kept by a plain account: nobody when started as root, else the caller.
if [ "$(id -u)" = 0 ]; then
    owner=nobody; group=$(id -gn nobody); internal=dovecot; login=dovenull
else
    owner=$(id -un); group=$(id -gn); internal=$owner; login=$owner
fi
chown "$owner:$group" "$dir/mail"
uid=$(id -u "$owner"); gid=$(getent group "$group" | cut -d: -f3)

openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" >/dev/null 2>&1
echo "$user:{PLAIN}$password:$uid:$gid::$dir/mail/$user::" > "$dir/users"

cat > "$dir/common.conf" <<EOF
protocols = imap
listen = 127.0.0.1
default_internal_user = $internal
default_login_user = $login
first_valid_uid = 1
ssl_cert = <$dir/cert.pem
ssl_key = <$dir/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
# A refused sign-in is answered at once and not held against the address.
auth_failure_delay = 0
mail_location = maildir:~/Maildir:LAYOUT=fs
namespace inbox {
  inbox = yes
  separator = /
}
passdb {
  driver = passwd-file
  args = scheme=PLAIN $dir/users
}
userdb {
  driver = passwd-file
  args = $dir/users
}
service anvil {
  chroot =
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
service imap-login {
  chroot =
}
service stats {
  inet_listener http {
    port = 0
  }
}
EOF

# start NAME SSL PLAIN-PORT SSL-PORT (a port of 0: no such listener)
start() {
    cat > "$dir/$1.conf" <<EOF
!include $dir/common.conf
base_dir = $dir/$1
state_dir = $dir/$1/state
log_path = $dir/$1/dovecot.log
ssl = $2
service imap-login {
  inet_listener imap {
    port = $3
  }
  inet_listener imaps {
    port = $4
    ssl = yes
  }
}
EOF
    dovecot -c "$dir/$1.conf"
}
start plain no "$port" 0
start ssl required 0 "$ssl_port"
for p in "$port" "$ssl_port"; do
    for i in $(seq 50); do
        (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null && break
        sleep 0.1
    done
done

cat <<EOF
export WELNELIX_IMAP_HOST=127.0.0.1
export WELNELIX_IMAP_PORT=$port
export WELNELIX_IMAP_SSL_PORT=$ssl_port
export WELNELIX_IMAP_USER=$user
export WELNELIX_IMAP_PASSWORD=$password
export WELNELIX_IMAP_MAIL=$dir/mail/$user/Maildir
export WELNELIX_IMAP_DIR=$dir
EOF
