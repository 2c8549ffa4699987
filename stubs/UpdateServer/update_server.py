#!/usr/bin/env python3
"""STAND-IN for MapAuthor's update server (http://downloads.example/), not part of MapAuthor.

Serves the files of one folder over HTTP on the loopback address: maversion.html (the current
version) and the five files MapAuthLoader downloads (MapAuthor.exe, valneza.dll, gsControl.dll,
GarsaLix.dll, QuasaVia.dll). It answers as an HTTP proxy too, so the loader needs no code change:
Mono's WebRequest takes its proxy from the http_proxy variable, and a request for
http://downloads.example/<file> comes here as "GET http://downloads.example/<file>".

    python3 update_server.py FOLDER [PORT]      (PORT 0 picks a free one; the first line printed names it)
"""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        # a proxy request carries the whole URL: keep only its path
        return super().translate_path(urllib.parse.urlsplit(path).path)


def main():
    folder = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8080
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
    print("serving %s on 127.0.0.1:%d" % (folder, server.server_address[1]), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
