"""pyftpdlib as an FTPS server with explicit TLS (AUTH TLS, PBSZ, PROT), which pyftpdlib's command
line has no option for. TLS is required on the control and data connections, so a client that
does not secure both is refused. Arguments: ADDRESS PORT FOLDER USER PASSWORD CERTFILE KEYFILE.
"""
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

address, port, folder, user, password, certfile, keyfile = sys.argv[1:8]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm='elradfmwMT')
TLS_FTPHandler.authorizer = authorizer
TLS_FTPHandler.certfile = certfile
TLS_FTPHandler.keyfile = keyfile
TLS_FTPHandler.tls_control_required = True
TLS_FTPHandler.tls_data_required = True
FTPServer((address, int(port)), TLS_FTPHandler).serve_forever()
