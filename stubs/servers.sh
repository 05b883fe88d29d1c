#!/bin/bash
# Starts or stops the local servers the tests and the program talk to, all on 127.0.0.1:
#   FTP  2121  pyftpdlib, user drive / drivepass, root $DIR/ftp
#   FTPS 2990  pyftpdlib with explicit TLS (ftpsserver.py), same user and root, certificate
#              $DIR/ftps.crt for 127.0.0.1, trusted in Mono's machine store
#   SFTP 2222  sshd with internal-sftp, user drivesftp / drivepass or the RSA key $DIR/sftp_key (PEM)
#   S3   5055  moto_server (through s3server.py, which checks signatures as S3 does), bucket drivebucket
# Usage: servers.sh start|stop. State, logs and keys live in DIR; start leaves running servers alone.
# Needs root (for the drivesftp user and Mono's trust store) and Debian's python3-pyftpdlib,
# python3-openssl, openssl and openssh-server.
set -u
DIR=${DRIVEMAKER_SERVERS_DIR:-/tmp/drivemaker-servers}

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

running() { [ -f "$DIR/$1.pid" ] && kill -0 "$(cat "$DIR/$1.pid")" 2>/dev/null; }

# launch NAME PORT COMMAND...: starts COMMAND in the background unless NAME already runs or the
# port is taken, then waits up to 30 s for the port to accept connections.
launch() {
    local name=$1 port=$2 i
    shift 2
    if running "$name"; then echo "$name already running"; return 0; fi
    if listening "$port"; then echo "$name: port $port already in use, not started" >&2; return 0; fi
    "$@" >"$DIR/$name.log" 2>&1 </dev/null &
    echo $! >"$DIR/$name.pid"
    for i in $(seq 300); do
        if listening "$port"; then echo "$name listening on 127.0.0.1:$port"; return 0; fi
        running "$name" || break
        sleep 0.1
    done
    echo "$name failed to start, see $DIR/$name.log" >&2
    return 1
}

setup_sftp() {
    local home
    id drivesftp >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin drivesftp || return 1
    echo drivesftp:drivepass | chpasswd || return 1
    home=$(getent passwd drivesftp | cut -d: -f6)
    install -d -o drivesftp -g drivesftp -m 755 "$home" "$home/data"
    install -d -o drivesftp -g drivesftp -m 700 "$home/.ssh"
    [ -f "$DIR/ssh_host_rsa_key" ] || ssh-keygen -q -t rsa -N '' -f "$DIR/ssh_host_rsa_key" || return 1
    [ -f "$DIR/sftp_key" ] || ssh-keygen -q -t rsa -m PEM -N '' -f "$DIR/sftp_key" || return 1
    install -o drivesftp -g drivesftp -m 600 "$DIR/sftp_key.pub" "$home/.ssh/authorized_keys"
    mkdir -p /run/sshd
    cat >"$DIR/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port 2222
HostKey $DIR/ssh_host_rsa_key
PidFile none
UsePAM no
PasswordAuthentication yes
PubkeyAuthentication yes
AllowUsers drivesftp
Subsystem sftp internal-sftp
ForceCommand internal-sftp
EOF
}

# The FTPS certificate is made once per DIR, for the address clients use (127.0.0.1, as the
# IP name and the CN), and trusted for Mono as Debian's own CA update does it (ca-certificates-mono's
# hook): cert-sync fills Mono's machine store (its old and BTLS parts) from a bundle, here the
# system's CA bundle plus this certificate. cert-sync also drops what the bundle lacks, so it is
# never given the certificate alone. The O= part keeps the subject apart from certificates of
# earlier DIRs, whose store entries would otherwise share one file name.
setup_ftps() {
    if [ ! -f "$DIR/ftps.crt" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=DriveMaker test $(date +%s%N)/CN=127.0.0.1" \
            -addext subjectAltName=IP:127.0.0.1 -keyout "$DIR/ftps.key" -out "$DIR/ftps.crt" 2>/dev/null || return 1
    fi
    cat /etc/ssl/certs/ca-certificates.crt "$DIR/ftps.crt" >"$DIR/ca-bundle.crt" || return 1
    cert-sync --quiet "$DIR/ca-bundle.crt" >/dev/null
}

stop_one() {
    local name=$1 i
    if running "$name"; then
        kill "$(cat "$DIR/$name.pid")"
        for i in $(seq 50); do running "$name" || break; sleep 0.1; done
        echo "$name stopped"
    fi
    rm -f "$DIR/$name.pid"
}

case "${1:-}" in
start)
    mkdir -p "$DIR/ftp"
    rc=0
    launch ftp 2121 /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$DIR/ftp" -u drive -P drivepass || rc=1
    setup_ftps && launch ftps 2990 /usr/bin/python3 "$(dirname "$0")/ftpsserver.py" 127.0.0.1 2990 "$DIR/ftp" \
        drive drivepass "$DIR/ftps.crt" "$DIR/ftps.key" || rc=1
    setup_sftp && launch sftp 2222 /usr/sbin/sshd -D -e -f "$DIR/sshd_config" || rc=1
    launch s3 5055 python3 "$(dirname "$0")/s3server.py" -H 127.0.0.1 -p 5055 || rc=1
    # A bucket to try profiles with; moto checks no credentials until a test turns that on.
    curl -s -o /dev/null -X PUT http://127.0.0.1:5055/drivebucket || true
    exit $rc
    ;;
stop)
    for name in ftp ftps sftp s3; do stop_one "$name"; done
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
