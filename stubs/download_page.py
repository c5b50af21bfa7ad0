#!/usr/bin/env python3
# Stand-in for the update download page: answers every request, direct or sent through it as an
# HTTP proxy (http_proxy), with a page whose link names the installer file SageTray_<version>.msi.
# Usage: download_page.py VERSION [PORT]   (port 8081 unless told)
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

VERSION = sys.argv[1]
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8081


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        name = "SageTray_%s.msi" % VERSION
        body = ('<html><body><h1>Downloads</h1><a href="/files/%s">%s</a></body></html>' % (name, name)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
