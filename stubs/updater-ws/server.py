#!/usr/bin/env python3
"""Stand-in for the update web service (UpdaterWS.asmx) that the program's update, feedback and
error log talk to, on 127.0.0.1. It answers the program's SOAP calls for real:

  GetVersionInfo, GetVersionInfo2  list the files of --files with ids, MD5 hashes, a new session
                                   id and the address of Download.ashx on this server
  Download.ashx?Id=N               serves file N of that list
  SetFeedback, ErrorLog            append what they get to feedback.log / errors.log in --data
  PUT <path>                       keeps the uploaded body as --data/uploads/<path>

Usage: server.py --port 8731 --files DIR --data DIR
"""
import argparse, hashlib, http.server, os, urllib.parse, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

NS = "http://tempuri.org/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"


def listing(folder):
    """The files of the folder, sorted, as (id, relative name, path)."""
    names = []
    for root, _, files in os.walk(folder):
        for name in files:
            path = os.path.join(root, name)
            names.append(os.path.relpath(path, folder))
    return [(i + 1, name, os.path.join(folder, name)) for i, name in enumerate(sorted(names))]


def md5(path):
    with open(path, "rb") as f:
        return hashlib.md5(f.read()).hexdigest()


def text(element, name):
    found = element.find(".//{%s}%s" % (NS, name))
    return found.text or "" if found is not None else ""


class Handler(http.server.BaseHTTPRequestHandler):
    def envelope(self, method, result):
        body = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
                '<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse></soap:Body></soap:Envelope>'
                % (SOAP, method, NS, method, result, method, method)).encode("utf-8")
        self.reply(200, body, "text/xml; charset=utf-8")

    def reply(self, status, body, content_type="text/plain"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def keep(self, file_name, line):
        with open(os.path.join(self.server.data, file_name), "a", encoding="utf-8") as f:
            f.write(line + "\n")

    def version_info(self):
        host = self.headers.get("Host", "127.0.0.1:%d" % self.server.server_port)
        files = "".join("<VersionFileInfo><Id>%d</Id><Name>%s</Name><Hash>%s</Hash></VersionFileInfo>"
                        % (i, escape(name), md5(path)) for i, name, path in listing(self.server.files))
        return ("<Data><SessionId>%s</SessionId><SourceURL>http://%s/Services/Download.ashx</SourceURL>"
                "<Files>%s</Files></Data><ErrorCode>0</ErrorCode>" % (uuid.uuid4(), host, files))

    def do_POST(self):
        if not urllib.parse.urlparse(self.path).path.endswith("/UpdaterWS.asmx"):
            return self.reply(404, b"not found")
        method = self.headers.get("SOAPAction", "").strip('"').rsplit("/", 1)[-1]
        request = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        if method in ("GetVersionInfo", "GetVersionInfo2"):
            self.envelope(method, self.version_info())
        elif method == "SetFeedback":
            self.keep("feedback.log", "rank=%s comment=%s email=%s" % (
                text(request, "Rank"), text(request, "Comment"), text(request, "EmailAddress")))
            self.envelope(method, "<Data>true</Data><ErrorCode>0</ErrorCode>")
        elif method == "ErrorLog":
            self.keep("errors.log", text(request, "message").replace("\n", " | "))
            self.envelope(method, "<Data>true</Data><ErrorCode>0</ErrorCode>")
        else:
            self.reply(500, b"unknown method")

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        if url.path.endswith("/Download.ashx"):
            wanted = urllib.parse.parse_qs(url.query).get("Id", [""])[0]
            for i, _, path in listing(self.server.files):
                if str(i) == wanted:
                    with open(path, "rb") as f:
                        return self.reply(200, f.read(), "application/octet-stream")
        self.reply(404, b"not found")

    def do_PUT(self):
        target = os.path.join(self.server.data, "uploads", urllib.parse.urlparse(self.path).path.lstrip("/"))
        os.makedirs(os.path.dirname(target), exist_ok=True)
        with open(target, "wb") as f:
            f.write(self.body())
        self.reply(201, b"")

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().strip(), 16)
                if size == 0:
                    self.rfile.readline()
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8731)
    parser.add_argument("--files", required=True)
    parser.add_argument("--data", required=True)
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.files, server.data = args.files, args.data
    server.serve_forever()


if __name__ == "__main__":
    main()
