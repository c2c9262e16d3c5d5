#!/usr/bin/env python3
"""Writes src/garberex.dxfs, the file signature data embedded in the library (GarbeRex.NET.garberex.dxfs).

Format read by FileSignatureLoader: "DEXTFSIGDATA", 4 version bytes, then one segment per signature:
"ES", a big-endian int16 segment length (header included), extension length and UTF-8 extension,
checked flag, method (1 straight, 2 masked, 3 from the end), big-endian int64 offset, byte count,
the bytes, and the mask bytes for method 2.
Run: python3 GarbeRexNET/tools/make_dxfs.py
"""
import os, struct

SIGNATURES = [
    (".jpg", "FFD8FF"), (".jpeg", "FFD8FF"),
    (".png", "89504E470D0A1A0A"),
    (".gif", "474946383761"), (".gif", "474946383961"),
    (".bmp", "424D"),
    (".pdf", "25504446"),
    (".zip", "504B0304"), (".zip", "504B0506"),
]

def segment(ext, hexes, method=1, offset=0):
    name = ext.encode("utf-8")
    data = bytes.fromhex(hexes)
    body = bytes([len(name)]) + name + bytes([1, method]) + struct.pack(">q", offset) + bytes([len(data)]) + data
    return b"ES" + struct.pack(">h", len(body) + 4) + body

out = b"DEXTFSIGDATA" + bytes([1, 0, 0, 0]) + b"".join(segment(e, h) for e, h in SIGNATURES)
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "garberex.dxfs"), "wb") as f:
    f.write(out)
