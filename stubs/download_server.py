#!/usr/bin/env python3
"""Stand-in for the vendor's download server (see README): not the real server.

Usage: download_server.py FOLDER PORT. Serves FOLDER on 127.0.0.1:PORT. install/<version>/
GetInstallationData.php answers the JSON list of the relative paths of the files under
install/<version>/; every other path answers the file, or 404.
"""
import http.server
import json
import os
import sys
import urllib.parse

ROOT = os.path.abspath(sys.argv[1])


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).strip('/')
        parts = path.split('/')
        full = os.path.join(ROOT, *parts)
        if len(parts) == 3 and parts[0] == 'install' and parts[2] == 'GetInstallationData.php':
            folder = os.path.dirname(full)
            files = sorted(os.path.relpath(os.path.join(top, name), folder).replace(os.sep, '/')
                           for top, _, names in os.walk(folder) for name in names)
            self.answer(200, json.dumps(files).encode())
        elif os.path.isfile(full):
            with open(full, 'rb') as file:
                self.answer(200, file.read())
        else:
            self.answer(404, b'')

    def answer(self, status, body):
        self.send_response(status)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


if __name__ == '__main__':
    http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])), Handler).serve_forever()
