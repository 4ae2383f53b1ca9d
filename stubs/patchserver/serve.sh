#!/bin/sh
# Stand-in for the game's patch server: serves this folder over HTTP on 127.0.0.1, port 8000
# unless one is given. launcher/ and game/ each hold patches.txt and <from>_<to>/patch.zip.
cd "$(dirname "$0")" && exec python3 -m http.server --bind 127.0.0.1 "${1:-8000}"
