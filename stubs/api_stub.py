#!/usr/bin/env python3
"""Stand-in for the Download Manager API, its file host and Application Insights ingestion.

A small HTTP server on loopback. Its state (customers, tokens, settings, each customer's queue)
is read from api_data.json beside it and then kept in memory: updates and deletes change it until
the server stops. It serves each file's bytes, generated from the size the data gives, with Range
support (without a length for files marked NoLength), and answers an error code for files the
data marks so. The files are served from an
origin of their own (--file-port, by default the API's port + 100), as the real file host is
another host than the API: the program's first API call makes the API's connection pool with
the default limit of 2, so downloads on the API's origin would take every connection it has.
POST /v2/track takes telemetry items. Every request and its answer is logged to the log file and
to standard output.

    python3 stubs/api_stub.py [--port 5089] [--file-port 5189] [--data stubs/api_data.json] [--log /tmp/ldm-stub.log]
"""
import argparse
import gzip
import json
import os
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))

def file_bytes(file_id, start, end):
    """Bytes start..end-1 of a file: byte i is (i * 7 + id) mod 251."""
    pattern = bytes((i * 7 + file_id) % 251 for i in range(251))
    repeated = pattern * ((end - start) // 251 + 2)
    return repeated[start % 251:start % 251 + end - start]


class State:
    def __init__(self, path):
        with open(path, encoding="utf-8") as f:
            data = json.load(f)
        self.settings = data["settings"]
        self.customers = data["customers"]
        # The file host keeps every file of the data, also after the API's queue has dropped it.
        self.files = {i["DownloadFileId"]: i for c in self.customers.values() for i in c["queue"] if i["Type"] == "File"}
        self.requests = {}  # file id -> requests seen, for files that fail their first ones
        self.lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    state = None
    log_path = None
    file_origin = None

    def log_message(self, fmt, *args):
        pass

    def handle(self):
        try:
            super().handle()
        except ConnectionError:
            pass

    def log(self, text):
        line = "%s %s %s -> %s" % (time.strftime("%H:%M:%S"), self.command, self.path, text)
        print(line, flush=True)
        with open(self.log_path, "a", encoding="utf-8") as f:
            f.write(line + "\n")

    def end_headers(self):
        # One request a connection, so no client holds a pooled connection to an old server.
        self.send_header("Connection", "close")
        self.close_connection = True
        super().end_headers()

    def reply(self, status, body, content_type="application/json"):
        data = body.encode("utf-8") if isinstance(body, str) else body
        # Logged before the answer, so a caller that has its answer finds the call in the log.
        self.log("%d %s" % (status, data[:300].decode("utf-8", "replace")))
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def query(self):
        return {k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}

    def route(self):
        path = urlparse(self.path).path.rstrip("/")
        if path.startswith("/api/values/"):
            return path[len("/api/values/"):]
        return path

    def customer(self, key):
        q = {k.lower(): v for k, v in self.query().items()}
        return self.state.customers.get(q.get(key, ""))

    def do_GET(self):
        route = self.route()
        st = self.state
        if route == "GetAuthToken":
            customer = self.customer("customerid")
            return self.reply(200, json.dumps(customer["token"] if customer else "0"))
        if route == "GetLdmSettings":
            return self.reply(200, json.dumps(st.settings))
        if route == "GetContainerById":
            customer = self.customer("customerid")
            items = []
            with st.lock:
                for item in (customer["queue"] if customer else []):
                    d = {k: item.get(k) for k in ("Type", "Data", "ParentId", "ContentFolderName", "DownloadFileId")}
                    if item["Type"] == "File":
                        d["DownLoadUrl"] = "%s/files/%d/%s" % (self.file_origin, item["DownloadFileId"], os.path.basename(item["Data"]))
                    items.append(d)
            return self.reply(200, json.dumps(items))
        if route.startswith("/files/"):
            return self.serve_file(int(route.split("/")[2]))
        return self.reply(404, json.dumps("Not found"))

    def serve_file(self, file_id):
        st = self.state
        item = st.files.get(file_id)
        if item is None:
            return self.reply(404, "Not found", "text/plain")
        with st.lock:
            seen = st.requests[file_id] = st.requests.get(file_id, 0) + 1
        if "FailWith" in item:
            return self.reply(item["FailWith"], "Failed on purpose", "text/plain")
        if seen <= item.get("FailFirst", 0):
            return self.reply(500, "Failed on purpose, request %d" % seen, "text/plain")
        size = item["Size"]
        start, status = 0, 200
        rng = self.headers.get("Range")
        if rng and rng.startswith("bytes="):
            start = int(rng[6:].split("-")[0])
            if start >= size:
                self.log("416 Range %s" % rng)
                self.send_response(416)
                self.send_header("Content-Range", "bytes */%d" % size)
                self.send_header("Content-Length", "0")
                return self.end_headers()
            status = 206
        self.log("%d %s bytes %d-%d of %d" % (status, item["Data"], start, size - 1, size))
        self.send_response(status)
        self.send_header("Content-Type", "application/octet-stream")
        if not item.get("NoLength"):
            self.send_header("Content-Length", str(size - start))
        if status == 206:
            self.send_header("Content-Range", "bytes %d-%d/%d" % (start, size - 1, size))
        self.end_headers()
        try:
            pos = start
            while pos < size:
                end = min(size, pos + 65536)
                self.wfile.write(file_bytes(file_id, pos, end))
                pos = end
        except (BrokenPipeError, ConnectionResetError):
            self.log("client closed %s at byte %d" % (item["Data"], pos))

    def do_PUT(self):
        route = self.route()
        q = self.query()
        st = self.state
        if route == "UpdateDownloadStatus":
            changed = 0
            with st.lock:
                for customer in st.customers.values():
                    for item in customer["queue"]:
                        if str(item["DownloadFileId"]) == q.get("downloadFileId"):
                            item["Status"] = q.get("downloadStatus", "")
                            changed += 1
            return self.reply(200, str(changed))
        if route == "UpdateDownloadQueueStatusForRemovedFiles":
            customer = self.customer("customerid")
            changed = 0
            with st.lock:
                for item in (customer["queue"] if customer else []):
                    if item["Type"] == "File" and item.get("Status") == "Cancelled":
                        item["Status"] = "Removed"
                        changed += 1
            return self.reply(200, str(changed))
        return self.reply(404, json.dumps("Not found"))

    def do_DELETE(self):
        route = self.route()
        st = self.state
        customer = self.customer("customerid")
        if route == "DeleteFilesByCustomerID" or route.startswith("DeleteFilesByCustomerIDAndContainerID/"):
            parent = route.split("/")[1] if "/" in route else None
            with st.lock:
                queue = customer["queue"] if customer else []
                kept = [i for i in queue if parent is not None and str(i["ParentId"]) != parent]
                deleted = len(queue) - len(kept)
                if customer:
                    customer["queue"] = kept
            return self.reply(200, str(deleted))
        return self.reply(404, json.dumps("Not found"))

    def do_POST(self):
        if self.route() != "/v2/track":
            return self.reply(404, json.dumps("Not found"))
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Content-Encoding") == "gzip" or body[:2] == b"\x1f\x8b":
            body = gzip.decompress(body)
        lines = [l for l in body.decode("utf-8").splitlines() if l.strip()]
        for line in lines:
            item = json.loads(line)
            base = item.get("data", {}).get("baseData", {})
            message = base.get("message") or base.get("name") or ""
            if base.get("exceptions"):
                message = base["exceptions"][0].get("message", "")
            self.log("telemetry %s %r %s" % (item.get("name"), message, json.dumps(base.get("properties", {}), sort_keys=True)))
        self.reply(200, json.dumps({"itemsReceived": len(lines), "itemsAccepted": len(lines), "errors": []}))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=int(os.environ.get("LDM_STUB_PORT", "5089")))
    parser.add_argument("--file-port", type=int)
    parser.add_argument("--data", default=os.path.join(HERE, "api_data.json"))
    parser.add_argument("--log", default=os.environ.get("LDM_STUB_LOG", "/tmp/ldm-stub.log"))
    args = parser.parse_args()
    Handler.state = State(args.data)
    Handler.log_path = args.log
    file_port = args.file_port or args.port + 100
    Handler.file_origin = "http://127.0.0.1:%d" % file_port
    files = ThreadingHTTPServer(("127.0.0.1", file_port), Handler)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    files.daemon_threads = server.daemon_threads = True
    threading.Thread(target=files.serve_forever, daemon=True).start()
    print("Download Manager API stand-in on http://127.0.0.1:%d, files on %s" % (args.port, Handler.file_origin), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
