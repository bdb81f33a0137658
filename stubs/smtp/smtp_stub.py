#!/usr/bin/python3
"""Stand-in mail server for this machine: SMTP on 127.0.0.1 with STARTTLS (Debian's aiosmtpd),
keeping each message it receives in a Maildir.
Usage: smtp_stub.py MAILDIR CERT KEY [port]"""
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox

maildir, cert, key = sys.argv[1:4]
port = int(sys.argv[4]) if len(sys.argv) > 4 else 8025
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.set_ciphers("DEFAULT:@SECLEVEL=0")  # Mono's SmtpClient needs the old ciphers and TLS 1.0
context.minimum_version = ssl.TLSVersion.TLSv1
context.load_cert_chain(cert, key)
Controller(Mailbox(maildir), hostname="127.0.0.1", port=port, tls_context=context,
           require_starttls=True).start()
threading.Event().wait()
