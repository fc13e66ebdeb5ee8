# Stand-in for one line (main or a backup) of the remote FTP file server: serves <root> read-only
# on <address>:<port>, so ftp://<line's name>:2120/Files/ is <root>/Files/, to the accounts the
# code logs in with (its placeholder user names and passwords, as they are).
# Usage: /usr/bin/python3 ftp.py <address> <port> <root>   (Debian's python3-pyftpdlib)
import logging
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

ACCOUNTS = [("<SERVER_USER>", "<SERVER_PASSWORD>"), ("<FTP_USER>", "<FTP_PASSWORD>"),
            ("<ftp-user>", "<ftp-password>"), ("<software-ftp-user>", "<software-ftp-password>")]

address, port, root = sys.argv[1], int(sys.argv[2]), sys.argv[3]
authorizer = DummyAuthorizer()
for user, password in ACCOUNTS:
    authorizer.add_user(user, password, root, perm="elr")
handler = FTPHandler
handler.authorizer = authorizer
logging.basicConfig(level=logging.WARNING)
FTPServer((address, port), handler).serve_forever()
