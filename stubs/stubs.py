#!/usr/bin/env python3
"""Stand-in for the tracking server (port 9100), the barcode reader (9004) and the PLC (8501) on
127.0.0.1, with the units of wip.csv. Prints each request and reply."""
import itertools, os, socketserver, threading

UNITS = dict(line.split(",", 1) for line in open(os.path.join(os.path.dirname(__file__), "wip.csv")).read().split())
codes = itertools.cycle(list(UNITS) + ["ERROR"])
registers = {}


def tracking(request):
    f = request.split(",")
    if f[0] == "WIP" and len(f) == 3:
        return "OK," + UNITS[f[1]] if f[1] in UNITS else "NG,%s not found" % f[1]
    if f[0] != "PDCA" or len(f) != 20:
        return "NG,not WIP with 2 values or PDCA with 19"
    return "OK" if f[2] in UNITS else "NG,%s not found" % f[2]


def reader(request):
    return next(codes) if request == "LON" else "ERROR"


def plc(request):
    f = request.split()
    if len(f) == 3 and f[0] == "WR":
        registers[f[1]] = f[2]
        return "OK"
    return registers.get(f[1], "0") if len(f) == 2 and f[0] == "RD" else "NG"


def serve(port, answer):
    class Handler(socketserver.StreamRequestHandler):
        def handle(self):
            for line in self.rfile:
                request = line.decode().strip()
                reply = answer(request)
                print("%d: %s -> %s" % (port, request, reply), flush=True)
                self.wfile.write((reply + "\r\n").encode())
    server = socketserver.ThreadingTCPServer(("127.0.0.1", port), Handler)
    threading.Thread(target=server.serve_forever).start()


socketserver.ThreadingTCPServer.allow_reuse_address = True
for port, answer in (9100, tracking), (9004, reader), (8501, plc):
    serve(port, answer)
print("listening on 9100, 9004, 8501", flush=True)
