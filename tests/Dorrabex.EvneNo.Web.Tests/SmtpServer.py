# The mail server of the customer mail test: Debian's aiosmtpd (python3-aiosmtpd) on 127.0.0.1.
# Usage: /usr/bin/python3 SmtpServer.py PORT MAILDIR CERT KEY ACCOUNT PASSWORD
# It offers STARTTLS with CERT/KEY, accepts AUTH of ACCOUNT/PASSWORD only, stores each mail in the
# Maildir MAILDIR and prints "ready" once it listens.
import asyncio
import ssl
import sys

from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

port, maildir, cert, key, account, password = sys.argv[1:7]

context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
# Mono's SmtpClient asks for TLS 1.0 only (SslProtocols.Default), which OpenSSL 3 allows at
# security level 0 only.
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT@SECLEVEL=0")
context.load_cert_chain(cert, key)


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=isinstance(auth_data, LoginPassword)
                      and auth_data.login == account.encode()
                      and auth_data.password == password.encode())


handler = Mailbox(maildir)
loop = asyncio.new_event_loop()
loop.run_until_complete(loop.create_server(
    lambda: SMTP(handler, tls_context=context, require_starttls=True,
                 authenticator=authenticate, auth_required=True),
    "127.0.0.1", int(port)))
print("ready", flush=True)
loop.run_forever()
