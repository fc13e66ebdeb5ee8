#!/bin/bash
# Stands in for the SMTP server of the Mail Configuration table: aiosmtpd (Debian python3-aiosmtpd)
# on 127.0.0.1, requiring STARTTLS with a self-signed certificate made here for the host name.
# Every message it receives is kept as a file in the Maildir <folder>/mail (new/), with the
# envelope in its X-MailFrom and X-RcptTo headers; the certificate is <folder>/cert.pem.
# Usage: stubs/servers/smtp.sh <port> <folder> <host name>
set -e
port="$1"; folder="$2"; host="$3"
mkdir -p "$folder"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=$host" \
    -keyout "$folder/key.pem" -out "$folder/cert.pem" 2>/dev/null
exec /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$port" --tlscert "$folder/cert.pem" --tlskey "$folder/key.pem" \
    -c aiosmtpd.handlers.Mailbox "$folder/mail"
