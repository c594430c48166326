#!/bin/bash
# Stand-in download server: builds the stand-in installer and serves it as /cgi-bin/download_exe
# on 127.0.0.1:${PORT:-8065} through Python's own http.server, which ignores the query string.
set -e
dir=$(mktemp -d)
dotnet build "$(dirname "$0")/installer" -o "$dir/build" >/dev/null
mkdir "$dir/cgi-bin"
cp "$dir/build/Installer.exe" "$dir/cgi-bin/download_exe"
exec python3 -m http.server --bind 127.0.0.1 --directory "$dir" "${PORT:-8065}"
