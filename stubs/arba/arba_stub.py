#!/usr/bin/env python3
"""Stand-in for ARBA's COT web service (presentarRemitos), which can't be reached from here.

Takes the multipart/form-data post of InterfazCOT (user, password, file, submit), checks user
and password against its own settings and answers with XML computed from the uploaded COT
file: a remito for each 02 line, SI when ARBA knows all of its 03 product codes (productos.txt),
NO with codigo 81 for an unknown code, NO with codigo 31 for a remito it has accepted before.
Usage: arba_stub.py [port]; settings ARBA_USER and ARBA_PASSWORD (sample values by default).
"""
import email.parser
import email.policy
import hashlib
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

USER = os.environ.get("ARBA_USER", "30500000007")
PASSWORD = os.environ.get("ARBA_PASSWORD", "cot-arba")
HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "productos.txt")) as f:
    KNOWN = {line.strip() for line in f if line.strip()}
accepted = set()
comprobantes = [0]


def form_fields(content_type, body):
    msg = email.parser.BytesParser(policy=email.policy.compat32).parsebytes(
        b"Content-Type: " + content_type.encode() + b"\r\n\r\n" + body)
    fields = {}
    for part in msg.get_payload():
        name = part.get_param("name", header="content-disposition")
        filename = re.search(r'filename="([^"]*)"', part.get("content-disposition", ""))
        fields[name] = (filename and filename.group(1), part.get_payload(decode=True).decode("utf-8"))
    return fields


def remito_xml(numero, procesado, codigo=None, descripcion=None):
    xml = "<remito><numeroUnico>%s</numeroUnico><procesado>%s</procesado>" % (escape(numero), procesado)
    if codigo:
        xml += "<errores><error><codigo>%s</codigo><descripcion>%s</descripcion></error></errores>" % (
            codigo, escape(descripcion))
    return xml + "</remito>"


def answer(filename, content):
    remitos = []  # [numero unico, unknown product codes]
    for line in content.splitlines():
        fields = line.split("|")
        if fields[0] == "02" and len(fields) > 2:
            remitos.append([fields[2], []])
        elif fields[0] == "03" and len(fields) > 1 and remitos and fields[1].strip() not in KNOWN:
            remitos[-1][1].append(fields[1].strip())
    comprobantes[0] += 1
    xml = ""
    for numero, unknown in remitos:
        if unknown:
            xml += remito_xml(numero, "NO", "81", "Producto: %s inexistente en el nomenclador" % unknown[0])
        elif numero in accepted:
            xml += remito_xml(numero, "NO", "31", "El remito ya fue informado")
        else:
            accepted.add(numero)
            xml += remito_xml(numero, "SI")
    return ("<TBCOMPROBANTE><cuitEmpresa>%s</cuitEmpresa><numeroComprobante>%d</numeroComprobante>"
            "<nombreArchivo>%s</nombreArchivo><codigoIntegridad>%s</codigoIntegridad>"
            "<validacionesRemitos class=\"list\">%s</validacionesRemitos></TBCOMPROBANTE>") % (
        USER, comprobantes[0], escape(filename), hashlib.md5(content.encode()).hexdigest(), xml)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"]))
        fields = form_fields(self.headers["Content-Type"], body)
        if fields.get("user", (0, ""))[1] != USER or fields.get("password", (0, ""))[1] != PASSWORD:
            xml = "<TBError><tipoError>1</tipoError><codigo>12</codigo><mensaje>Usuario o clave incorrectos</mensaje></TBError>"
        else:
            filename, content = fields["file"]
            xml = answer(filename.replace("\\", "/").split("/")[-1], content)
        data = ('<?xml version="1.0" encoding="UTF-8"?>' + xml).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8089
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
