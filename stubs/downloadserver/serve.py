#!/usr/bin/env python3
"""Stand-in for the vendor's download server: serves a catalogue folder (make_catalogue.py OUTDIR) as static
files over plain HTTP on 127.0.0.1, with Content-Length (Python's http.server).

Usage: serve.py PORT [FOLDER]   (FOLDER defaults to the current folder)
"""
import functools
import http.server
import sys

folder = sys.argv[2] if len(sys.argv) > 2 else '.'
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), handler).serve_forever()
