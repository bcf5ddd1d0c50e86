# Stand-in for the vendor's licence site, licensing.example:80. It is a licence server, so it always refuses:
# every request gets 403, with a body that says what it refused.
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refuse(BaseHTTPRequestHandler):
    def do_GET(self):
        body = ("refused: " + self.path).encode()
        self.send_response(403)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_POST = do_PUT = do_DELETE = do_GET


HTTPServer(("127.0.0.1", 80), Refuse).serve_forever()
