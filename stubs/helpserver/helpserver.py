#!/usr/bin/env python3
"""Stand-in for the online help server of the help bricks, bound to 127.0.0.1 only.

It holds the tiny help book under book/ (book.json plus one text folder per language and book, whose
HelpBrick-sitemap.xml lists the help items: help id, index name, topic) and serves:
- the REST content delivery service that MELSALIO.Help (014, version 3) calls, under /cds/;
- the static help host that HelpStandardizationBrick (002, version 2) downloads from: the site map
  /{product}/{version}/HelpBrick-sitemap.xml, the book zips /{product}/{version}/{lang}/{book}.zip and the
  book pages /{product}/{version}/{lang}/{book}/{page} and landing pages /{product}/{version}/LandingPages/{lang}/{page}.
The zips are built here from the text files. With --cert/--key it serves https (host name localhost).

Start: python3 helpserver.py [--port N] [--cert cert.pem --key key.pem]
The port comes from --port, else HELPSERVER_PORT, else a free one; the first line printed is "PORT <n>".
"""
import argparse, email.utils, io, json, os, ssl, time, zipfile
import xml.etree.ElementTree as ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote
from xml.sax.saxutils import escape

ROOT = os.path.join(os.path.dirname(os.path.realpath(__file__)), 'book')
BOOK = json.load(open(os.path.join(ROOT, 'book.json'), encoding='utf-8'))
PRODUCT, VERSION, LANGS = BOOK['product'], BOOK['version'], BOOK['languages']
STARTED = time.time()
MB = 1024.0 * 1024.0


def zip_folder(folder, prefix):
    data = io.BytesIO()
    with zipfile.ZipFile(data, 'w', zipfile.ZIP_DEFLATED) as z:
        for base, _, files in sorted(os.walk(folder)):
            for name in sorted(files):
                path = os.path.join(base, name)
                z.write(path, prefix + os.path.relpath(path, folder).replace(os.sep, '/'))
    return data.getvalue()


def folder_size(folder):
    return sum(os.path.getsize(os.path.join(b, f)) for b, _, fs in os.walk(folder) for f in fs)


def help_items(folder):
    items = ElementTree.parse(os.path.join(folder, 'HelpBrick-sitemap.xml')).getroot().iter('HelpItem')
    return [(i.findtext('HelpID'), i.findtext('IndexName'), i.findtext('TopicUrl')) for i in items]


# One entry per book and language: node id, name, languages, sizes, help items, the zip for 014 (pages at its
# root) and the zip for 002 (pages under {version}/{lang}/{book}/).
BOOKS = []
for name, book in BOOK['books'].items():
    for lang, culture in LANGS.items():
        folder = os.path.join(ROOT, lang, name)
        if os.path.isdir(folder):
            cds_zip = zip_folder(folder, '')
            BOOKS.append(dict(id='b-%s-%s' % (lang, name), name=name, lang=lang, culture=culture, book=book,
                              folder=folder, size=folder_size(folder), zip=cds_zip, items=help_items(folder),
                              sitemap_zip=zip_folder(folder, '%s/%s/%s/' % (VERSION, lang, name))))
FRONTEND = zip_folder(os.path.join(ROOT, 'frontend'), '')


def node(node_id, assigned, data):
    return {'nodeId': node_id, 'nodeName': node_id, 'assignedTo': [{'type': t, 'target': {'nodeId': n}} for t, n in assigned],
            'header': {}, 'urls': {}, 'files': [], 'signatures': {}, 'data': data}


def collections(product=None, version=None, book_ids=None):
    """The metadata of the content delivery service, optionally cut down to a product version and to some books."""
    if (product or PRODUCT) != PRODUCT or (version or VERSION) != VERSION:
        return {'ProductData': [], 'ProductVersionData': [], 'GroupData': [], 'VirtualBookData': [], 'BookData': []}
    books = [b for b in BOOKS if book_ids is None or b['id'] in book_ids]
    names = sorted({b['name'] for b in books})
    return {
        'ProductData': [node('p-0001', [], {'displayName': {'default': PRODUCT, 'pathName': PRODUCT}, 'type': 'product'})],
        'ProductVersionData': [node('pv-0001', [('Product', 'p-0001')], {'displayName': {'default': VERSION, 'pathName': VERSION}, 'type': 'productVersion'})],
        'GroupData': [],
        'VirtualBookData': [node('vb-' + n, [('productVersion', 'pv-0001')],
                                 {'availableLanguages': [b['culture'] for b in BOOKS if b['name'] == n],
                                  'displayName': {'default': n, 'pathName': n}, 'type': 'virtualBook'}) for n in names],
        'BookData': [node(b['id'], [('virtualBook', 'vb-' + b['name'])],
                          {'language': b['culture'], 'size': '%.6f' % (b['size'] / MB), 'sizeCompressed': '%.6f' % (len(b['zip']) / MB),
                           'fileType': 'fmHelp', 'type': 'book', 'displayName': {'default': b['book']['title'][b['lang']], 'pathName': b['name']}})
                     for b in books]}


def indices(books):
    return [{'_id': 'i-%s-%s' % (b['id'], key), 'assignedTo': [{'type': 'book', 'target': {'nodeId': b['id']}}], 'topicData': [],
             'data': {'indexKey': key, 'url': url, 'type': 'index', 'displayName': {'default': key}}}
            for b in books for _, key, url in b['items']]


def sizes(books):
    return {'size': '%.6f' % (sum(b['size'] for b in books) / MB), 'sizeCompressed': '%.6f' % (sum(len(b['zip']) for b in books) / MB)}


def sitemap():
    """HelpBrick-sitemap.xml of 002: product, version, one Language element per language with its books."""
    languages = ''.join(
        '<Language value="%s" id="%s"><StructureInfo>%s</StructureInfo></Language>' % (lang, lang, ''.join(
            '<HelpBook id="%s" name="%s"><Title>%s</Title><ShortDescription/><RelativePath>%s\\%s\\%s</RelativePath>'
            '<FolderSize>%d</FolderSize><HelpBookReferenceNumber>%s</HelpBookReferenceNumber><HelpBookVisibility>false</HelpBookVisibility></HelpBook>'
            % (b['id'], b['name'], escape(b['book']['title'][lang]), VERSION, lang, b['name'], b['size'], b['book']['partno'])
            for b in BOOKS if b['lang'] == lang))
        for lang in LANGS if any(b['lang'] == lang for b in BOOKS))
    return ('<?xml version="1.0" encoding="utf-8"?><HelpBrickStructureFile><HelpProduct id="p-0001"><Product>%s</Product><ShortDescription/>'
            '<Version id="pv-0001" value="%s"><Product>%s %s</Product><ShortDescription/>%s</Version></HelpProduct></HelpBrickStructureFile>'
            % (escape(PRODUCT), VERSION, escape(PRODUCT), VERSION, languages)).encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    def send(self, body, status=200, kind='application/json', headers=()):
        if not isinstance(body, bytes):
            body = json.dumps(body).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        for key, value in headers:
            self.send_header(key, value)
        self.end_headers()
        self.wfile.write(body)

    def send_zip(self, data, filename):
        self.send(data, kind='application/zip', headers=[('Content-Disposition', 'attachment; filename=%s' % filename)])

    def request_parts(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        length = int(self.headers.get('Content-Length') or 0)
        body = json.loads(self.rfile.read(length) or b'null') if length else None
        return unquote(url.path).replace('\\', '/'), query, body

    def do_GET(self):
        path, q, _ = self.request_parts()
        if path.startswith('/cds/'):
            return self.cds_get(path[5:], q)
        parts = path.strip('/').split('/')
        if parts[:2] == [PRODUCT, VERSION]:
            if parts[2:] == ['HelpBrick-sitemap.xml']:
                return self.send(sitemap(), kind='application/xml')
            if len(parts) == 4 and parts[3].endswith('.zip'):
                book = next((b for b in BOOKS if b['lang'] == parts[2] and b['name'] + '.zip' == parts[3]), None)
                if book:
                    return self.send_zip(book['sitemap_zip'], parts[3])
            page = os.path.realpath(os.path.join(ROOT, *parts[2:]))
            if len(parts) > 4 and page.startswith(ROOT + os.sep) and os.path.isfile(page):
                return self.send(open(page, 'rb').read(), kind='text/html' if page.endswith('.htm') else 'application/octet-stream')
        self.send({'error': 'not found'}, 404)

    def cds_get(self, method, q):
        match = lambda b: q.get('product') == PRODUCT and q.get('version') == VERSION and q.get('lang', b['culture']) == b['culture']
        if method == 'isAlive':
            return self.send(True)
        if method == 'allCollections':
            return self.send(collections())
        if method == 'productSize':
            return self.send(sizes([b for b in BOOKS if match(b)]))
        if method == 'getAvailableHelpLanguages':
            return self.send({'availableLanguages': sorted({b['culture'] for b in BOOKS if match(b)})})
        if method == 'downloadFrontend':
            since = self.headers.get('If-Modified-Since')
            if since and email.utils.parsedate_to_datetime(since).timestamp() >= int(STARTED):
                return self.send(b'', 304)
            return self.send_zip(FRONTEND, 'frontend.zip')
        if method == 'downloadBook':
            book = next((b for b in BOOKS if b['id'] == q.get('bookPackageID') or
                         (b['name'] == q.get('bookPackage') and match(b))), None)
            if book:
                return self.send_zip(book['zip'], book['id'] + '.zip')
        self.send({'error': 'not found'}, 404)

    def do_POST(self):
        path, q, body = self.request_parts()
        method = path[5:] if path.startswith('/cds/') else None
        if method == 'allCollections':
            return self.send(collections(body.get('product'), body.get('productVersion'), body.get('localBookIds') or []))
        if method == 'indices' and 'BookName' in body:
            return self.send(indices([b for b in BOOKS if b['name'] == body['BookName'] and body['Language'] in (b['lang'], b['culture'])]))
        if method == 'indices':
            return self.send(indices([b for b in BOOKS if b['id'] in (body.get('localBookIds') or []) and b['culture'] == body.get('lang')]))
        if method == 'getBookSize':
            return self.send(sizes([b for b in BOOKS if b['name'] in body and q.get('product') == PRODUCT and q.get('version') == VERSION
                                    and q.get('lang', b['culture']) == b['culture']]))
        if method == 'csh':
            return self.send([{'nodeId': 'c-%s-%s' % (b['id'], key), 'assignedTo': [{'type': 'book', 'target': {'nodeId': b['id']}}],
                               'data': {'cshKey': key, 'url': url, 'type': 'csh'}}
                              for b in BOOKS if b['id'] in body['localBookIds'] for key, _, url in b['items']])
        if method == 'checkForBookUpdates':
            known = {b['id'] for b in BOOKS}
            return self.send([{'product': body['product'], 'productVersion': body['productVersion'], 'oldBookNodeId': i, 'newbookNodeId': ''}
                              for i in body['bookIds'] if i not in known])
        self.send({'error': 'not found'}, 404)

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('--port', type=int, default=int(os.environ.get('HELPSERVER_PORT', '0')))
    parser.add_argument('--cert')
    parser.add_argument('--key')
    args = parser.parse_args()
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    if args.cert:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
        server.socket = context.wrap_socket(server.socket, server_side=True)
    print('PORT %d' % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
