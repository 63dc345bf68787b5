#!/bin/bash
# Stands in for the download site behind setup.exe's Utils.Uris (.../$web/CabasSetup/ with
# setup.manifest, application.manifest and <version>_application/*.deploy).
# Usage: stubs/serve.sh [PORT] [CLIENT_VERSION]   (defaults 8765, 1.0.0.0; env WEBVIEW_VERSION)
# 1. points the built setup.exe.config's RootDefaultUri/RootFallbackUri at http://127.0.0.1:PORT/$web/CabasSetup/
# 2. writes that config as cabas_setup.exe.config into the temp folder ($TMPDIR, else /tmp), for the
#    copy of setup.exe that setup starts from there (on Windows it reads the compiled roots)
# 3. packages stubs/client/out/CLIENT_VERSION (+ that setup.exe.config) with `setup.exe -build`
#    into stubs/site/$web/CabasSetup
# 4. serves stubs/site on 127.0.0.1:PORT in the foreground (`stubs/serve.sh &` for background).
set -euo pipefail
PORT=${1:-8765}
CLIENT_VERSION=${2:-1.0.0.0}
WEBVIEW_VERSION=${WEBVIEW_VERSION:-120.0.2210.91}
STUBS=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$STUBS")
SETUP=$ROOT/src/bin/Debug/net48/setup.exe
SITE=$STUBS/site
URI="http://127.0.0.1:$PORT/\$web/CabasSetup/"

[ -f "$SETUP" ] || { echo "serve.sh: $SETUP is not built (cd src && dotnet build)" >&2; exit 1; }
[ -d "$STUBS/client/out/$CLIENT_VERSION" ] || "$STUBS/client/build.sh" >/dev/null
[ -d "$STUBS/client/out/$CLIENT_VERSION" ] || { echo "serve.sh: no client $CLIENT_VERSION" >&2; exit 1; }

python3 - "$SETUP.config" "$URI" <<'PY'
import re, sys
path, uri = sys.argv[1], sys.argv[2]
text = open(path, encoding="utf-8").read()
for name in ("RootDefaultUri", "RootFallbackUri"):
    text, n = re.subn(r'(<setting name="%s"[^>]*>\s*<value>)[^<]*(</value>)' % name,
                      lambda m: m.group(1) + uri + m.group(2), text)
    if n != 1:
        sys.exit("serve.sh: setting %s not found in %s" % (name, path))
open(path, "w", encoding="utf-8").write(text)
PY
cp "$SETUP.config" "${TMPDIR:-/tmp}/cabas_setup.exe.config"

# Package a copy of the client so stubs/client/out stays as built (-build copies setup.exe into it),
# with setup.exe's config, so that the installed setup.exe runs here too.
INPUT=$(mktemp -d); trap 'rm -rf "$INPUT"' EXIT
cp -r "$STUBS/client/out/$CLIENT_VERSION/." "$INPUT/"
rm -f "$INPUT/client.log"
cp "$SETUP.config" "$INPUT/"
rm -rf "$SITE"; mkdir -p "$SITE/\$web"
MONO_IOMAP=all LD_LIBRARY_PATH="$STUBS/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" \
  mono "$SETUP" -build "$CLIENT_VERSION" "$WEBVIEW_VERSION" "$INPUT" "$SITE/\$web/CabasSetup" \
  || { echo "serve.sh: setup.exe -build failed (exit $?)" >&2; exit 1; }
rm -rf "$INPUT"
[ -f "$SITE/\$web/CabasSetup/application.manifest" ] || { echo "serve.sh: -build made no application.manifest" >&2; exit 1; }

echo "serve.sh: serving $SITE at $URI"
exec python3 -m http.server "$PORT" --bind 127.0.0.1 --directory "$SITE"
