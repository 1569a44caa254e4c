#!/usr/bin/env python3
"""Stand-in for the Last.fm web site, for the Last.fm Photo Crawler plug-in.

Runs as the HTTP proxy that Mono's web requests use (http_proxy=http://127.0.0.1:PORT), so the
crawler's own addresses reach it unchanged. Every answer is computed from PHOTOS_DIR, which holds a
folder of photos (jpg, png or gif, named by photo id) for each artist:

  www.last.fm/music/<artist>/+images?page=N  the image list page N; past the last page, page 1
  www.last.fm/music/<artist>/+images/<id>    the photo page, with the image address in its view div
  userserve-ak.last.fm/serve/<n>/<id>.<ext>  the image itself, as stored (n: the artist's folder)
  anything else, or an artist with no folder 404

Usage: lastfm_proxy.py PHOTOS_DIR [--port PORT] [--per-page N]
"""
import argparse
import os
import re
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

TYPES = {".jpg": "image/jpeg", ".jpeg": "image/jpeg", ".png": "image/png", ".gif": "image/gif"}


class LastFMHandler(BaseHTTPRequestHandler):
    def artists(self):
        return sorted(d for d in os.listdir(self.server.photos_dir)
                      if os.path.isdir(os.path.join(self.server.photos_dir, d)))

    def photos(self, artist):
        folder = os.path.join(self.server.photos_dir, artist)
        return sorted(f for f in os.listdir(folder) if os.path.splitext(f)[1].lower() in TYPES)

    def find_artist(self, url_name):
        # The crawler writes spaces and slashes in a name as "+".
        for artist in self.artists():
            if re.sub(r"[\\/ ]", "+", artist) == unquote(url_name):
                return artist
        return None

    def send(self, body, content_type="text/html; charset=utf-8", status=200):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        page = re.fullmatch(r"/music/([^/]+)/\+images(?:/(\w+))?", url.path)
        image = re.fullmatch(r"/serve/(\d+)/(\w+\.\w+)", url.path)
        if url.hostname == "www.last.fm" and page and self.find_artist(page.group(1)):
            artist = self.find_artist(page.group(1))
            if page.group(2):
                self.photo_page(artist, page.group(2))
            else:
                self.image_list(artist, page.group(1), parse_qs(url.query).get("page", ["1"])[0])
        elif url.hostname == "userserve-ak.last.fm" and image and int(image.group(1)) < len(self.artists()):
            path = os.path.join(self.server.photos_dir, self.artists()[int(image.group(1))], image.group(2))
            if os.path.isfile(path):
                with open(path, "rb") as f:
                    self.send(f.read(), TYPES.get(os.path.splitext(path)[1].lower(), "application/octet-stream"))
            else:
                self.send(b"Not found", status=404)
        else:
            self.send(b"Not found", status=404)

    def image_list(self, artist, url_name, page):
        photos = self.photos(artist)
        per_page = self.server.per_page
        pages = max(1, (len(photos) + per_page - 1) // per_page)
        number = int(page) if page.isdigit() and 1 <= int(page) <= pages else 1
        links = "".join('<li><a href="/music/%s/+images/%s" class="pic"><img src="/thumb/%s" /></a></li>\n'
                        % (url_name, os.path.splitext(p)[0], os.path.splitext(p)[0])
                        for p in photos[(number - 1) * per_page:number * per_page])
        self.send(("<html><body><ul>\n%s</ul></body></html>\n" % links).encode())

    def photo_page(self, artist, photo_id):
        for p in self.photos(artist):
            if os.path.splitext(p)[0] == photo_id:
                address = "http://userserve-ak.last.fm/serve/%d/%s" % (self.artists().index(artist), p)
                self.send(('<html><body>\n<div id="view">\n<img src="%s" />\n</div><!-- #view -->\n</body></html>\n'
                           % address).encode())
                return
        self.send(b"Not found", status=404)


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the Last.fm web site, run as an HTTP proxy.")
    parser.add_argument("photos_dir")
    parser.add_argument("--port", type=int, default=8089)
    parser.add_argument("--per-page", type=int, default=10)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), LastFMHandler)
    server.photos_dir = args.photos_dir
    server.per_page = args.per_page
    print("serving on port %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
