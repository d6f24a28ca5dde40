#!/usr/bin/env python3
"""Drops files on the X window under the pointer, as a file manager does: the XDND protocol (version 5) over Xlib.
Usage: xdnd.py FILE..."""
import ctypes as C, sys, time
from urllib.parse import quote

x = C.CDLL("libX11.so.6")
x.XOpenDisplay.restype = C.c_void_p
x.XDefaultRootWindow.restype = C.c_ulong
x.XCreateSimpleWindow.restype = C.c_ulong
x.XInternAtom.restype = C.c_ulong
for f in ("XDefaultRootWindow", "XCreateSimpleWindow", "XInternAtom", "XSetSelectionOwner", "XSendEvent", "XChangeProperty",
          "XFlush", "XPending", "XNextEvent", "XQueryPointer", "XSelectInput"):
    getattr(x, f).argtypes = None
L = C.c_ulong


class ClientMessage(C.Structure):
    _fields_ = [("type", C.c_int), ("serial", L), ("send_event", C.c_int), ("display", C.c_void_p), ("window", L),
                ("message_type", L), ("format", C.c_int), ("l", C.c_long * 5)]


class SelectionRequest(C.Structure):
    _fields_ = [("type", C.c_int), ("serial", L), ("send_event", C.c_int), ("display", C.c_void_p), ("owner", L),
                ("requestor", L), ("selection", L), ("target", L), ("property", L), ("time", L)]


class SelectionNotify(C.Structure):
    _fields_ = [("type", C.c_int), ("serial", L), ("send_event", C.c_int), ("display", C.c_void_p), ("requestor", L),
                ("selection", L), ("target", L), ("property", L), ("time", L)]


class Event(C.Union):
    _fields_ = [("type", C.c_int), ("client", ClientMessage), ("request", SelectionRequest), ("notify", SelectionNotify),
                ("pad", C.c_long * 24)]


d = C.c_void_p(x.XOpenDisplay(None))
atom = lambda name: L(x.XInternAtom(d, name.encode(), 0))
root = L(x.XDefaultRootWindow(d))
source = L(x.XCreateSimpleWindow(d, root, 0, 0, 1, 1, 0, 0, 0))
r, c, rx, ry, wx, wy, m = L(), L(), C.c_int(), C.c_int(), C.c_int(), C.c_int(), C.c_uint()
x.XQueryPointer(d, root, C.byref(r), C.byref(c), C.byref(rx), C.byref(ry), C.byref(wx), C.byref(wy), C.byref(m))
target, uris = c, atom("text/uri-list")
data = "".join(f"file://{quote(p)}\r\n" for p in sys.argv[1:]).encode()
x.XSetSelectionOwner(d, atom("XdndSelection"), source, L(0))


def send(name, *l):
    e = Event()
    e.client = ClientMessage(33, 0, 1, d, target.value, atom(name).value, 32, (C.c_long * 5)(*l))
    x.XSendEvent(d, target, 0, L(0), C.byref(e))
    x.XFlush(d)


send("XdndEnter", source.value, 5 << 24, uris.value)
send("XdndPosition", source.value, 0, (rx.value << 16) | ry.value, 0, atom("XdndActionCopy").value)
end = time.time() + 3
while time.time() < end:
    if not x.XPending(d):
        time.sleep(0.01)
        continue
    e = Event()
    x.XNextEvent(d, C.byref(e))
    if e.type == 33 and e.client.message_type == atom("XdndStatus").value:
        send("XdndDrop", source.value, 0, 0)
    elif e.type == 30:
        q = e.request
        x.XChangeProperty(d, L(q.requestor), L(q.property), L(q.target), 8, 0, data, len(data))
        n = Event()
        n.notify = SelectionNotify(31, 0, 1, d, q.requestor, q.selection, q.target, q.property, q.time)
        x.XSendEvent(d, L(q.requestor), 0, L(0), C.byref(n))
        x.XFlush(d)
    elif e.type == 33 and e.client.message_type == atom("XdndFinished").value:
        sys.exit(0)
sys.exit("the window did not take the drop")
