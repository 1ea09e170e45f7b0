#!/usr/bin/env python3
"""Stand-in for the Office 365 Management Activity API, for runs and tests on this machine.

Serves, over HTTPS on 127.0.0.1, the audit records found in a folder: one subfolder per content
type (Audit.AzureActiveDirectory, Audit.SharePoint, Audit.General), each file in it one content
blob, a JSON array of records. The listing pages its blobs with a NextPageUri header; a request
without a bearer token from the sign-in stand-in for the tenant in the path gets 401.

    python3 o365_api.py --port 8443 --records records
"""
import argparse
import base64
import datetime
import http.server
import json
import os
import ssl
import urllib.parse

CONTENT_TYPES = ('Audit.AzureActiveDirectory', 'Audit.SharePoint', 'Audit.General')


def token_tenant(header):
    """The tenant that the sign-in stand-in put in the bearer token, or None."""
    if not header or not header.startswith('Bearer '):
        return None
    try:
        claims = urllib.parse.parse_qs(base64.b64decode(header[7:]).decode('utf-8'))
        return claims['tid'][0]
    except (ValueError, KeyError, UnicodeDecodeError):
        return None


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, status, body=b'', headers=()):
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        parts = url.path.strip('/').split('/')
        # api/v1.0/{tenant}/activity/feed/subscriptions/content or .../feed/audit/{type}/{blob}
        if len(parts) < 6 or parts[:2] != ['api', 'v1.0'] or parts[3:5] != ['activity', 'feed']:
            return self.answer(404)
        tenant = parts[2]
        if token_tenant(self.headers.get('Authorization')) != tenant:
            return self.answer(401, b'{"error":"invalid token for this tenant"}')
        if parts[5:] == ['subscriptions', 'content']:
            return self.listing(tenant, query.get('contentType', [''])[0], int(query.get('nextPage', ['0'])[0]))
        if len(parts) == 8 and parts[5] == 'audit' and parts[6] in CONTENT_TYPES:
            path = os.path.join(self.server.records, parts[6], os.path.basename(urllib.parse.unquote(parts[7])))
            if os.path.isfile(path):
                with open(path, 'rb') as blob:
                    return self.answer(200, blob.read())
        return self.answer(404)

    def listing(self, tenant, content_type, page):
        if content_type not in CONTENT_TYPES:
            return self.answer(400, b'{"error":"unknown content type"}')
        folder = os.path.join(self.server.records, content_type)
        blobs = sorted(os.listdir(folder)) if os.path.isdir(folder) else []
        size = self.server.page_size
        base = 'https://%s/api/v1.0/%s/activity/feed' % (self.headers.get('Host'), tenant)
        items = []
        for name in blobs[page * size:(page + 1) * size]:
            created = datetime.datetime.utcfromtimestamp(os.path.getmtime(os.path.join(folder, name)))
            items.append({'contentType': content_type,
                          'contentId': name,
                          'contentUri': '%s/audit/%s/%s' % (base, content_type, urllib.parse.quote(name)),
                          'contentCreated': created.strftime('%Y-%m-%dT%H:%M:%S.000Z'),
                          'contentExpiration': (created + datetime.timedelta(days=7)).strftime('%Y-%m-%dT%H:%M:%S.000Z')})
        headers = []
        if (page + 1) * size < len(blobs):
            headers.append(('NextPageUri', '%s/subscriptions/content?contentType=%s&PublisherIdentifier=%s&nextPage=%d'
                            % (base, content_type, tenant, page + 1)))
        self.answer(200, json.dumps(items).encode('utf-8'), headers)

    def log_message(self, format, *args):
        pass


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description='Office 365 Management Activity API stand-in')
    parser.add_argument('--port', type=int, default=8443)
    parser.add_argument('--records', default=os.path.join(here, 'records'))
    parser.add_argument('--page-size', type=int, default=2)
    parser.add_argument('--cert', default='/usr/local/share/o365-api-stand-in/localhost.pem')
    parser.add_argument('--key', default='/usr/local/share/o365-api-stand-in/localhost.key')
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.records, server.page_size = args.records, args.page_size
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(args.cert, args.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print('listening on https://localhost:%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
