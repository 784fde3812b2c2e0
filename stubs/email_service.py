#!/usr/bin/env python3
"""Stand-in for the UEmailService SOAP email service, a server that can't be had here.
Answers SendEmailNotification on 127.0.0.1:8731 (the endpoint in src/App.config) and delivers each
email it is sent as an .eml file in the outbox folder (stubs/outbox, or the first argument)."""
import base64, os, sys, time
from email.message import EmailMessage
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.etree import ElementTree

OUTBOX = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), 'outbox')
RESPONSE = (b'<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>'
            b'<SendEmailNotificationResponse xmlns="http://tempuri.org/"/></s:Body></s:Envelope>')


def child(element, name):
    return next((c for c in element if c.tag.split('}')[-1] == name), None)


def items(element, name):
    found = child(element, name)
    return [] if found is None else list(found)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers['Content-Length']))
        envelope = ElementTree.fromstring(body)
        parameter = next(e for e in envelope.iter() if e.tag.split('}')[-1] == 'emailParameter')
        message = EmailMessage()
        message['From'] = child(child(parameter, 'Credentials'), 'UserName').text
        for header in ('To', 'CC', 'BCC'):
            message[header] = ', '.join(c.text or '' for c in items(parameter, header))
        message['Subject'] = child(parameter, 'Subject').text or ''
        message.set_content(child(parameter, 'Contents').text or '', subtype='html')
        for attachment in items(parameter, 'Attachments'):
            message.add_attachment(base64.b64decode(child(attachment, 'FileContents').text or ''),
                                   maintype='application', subtype='octet-stream',
                                   filename=child(attachment, 'FileName').text)
        os.makedirs(OUTBOX, exist_ok=True)
        with open(os.path.join(OUTBOX, '%.6f.eml' % time.time()), 'wb') as f:
            f.write(bytes(message))
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(RESPONSE)))
        self.end_headers()
        self.wfile.write(RESPONSE)


HTTPServer(('127.0.0.1', 8731), Handler).serve_forever()
