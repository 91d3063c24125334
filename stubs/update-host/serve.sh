#!/usr/bin/env bash
# Stand-in for the update host (AppInfo.UpdateEndpoint): serves this folder on 127.0.0.1.
# Point the program at it with
#   POSTCARDDESK_UPDATE_ENDPOINT=http://127.0.0.1:8765/installers/manifests/PostcardDesk-latest.json
# The manifest's installer URL names port 8765; another port needs the manifest edited to match.
cd "$(dirname "$0")"
exec python3 -m http.server --bind 127.0.0.1 "${1:-8765}"
