#!/usr/bin/env bash
# Stand-in for the vendor's build of its signed update package.
# Usage: make-package.sh <site folder> <version> <out.exe>
# Packs the site folder as Selbetra.WebterminalV2_<version>/, with a Selbetra.Webterminal.Versioninfo.json
# of that version, into sfx.cs compiled by mcs, and signs the result with osslsigncode. The
# self-signed code-signing certificate codesign.crt (with codesign.key) is made by openssl beside
# <out.exe> when it is not there yet; point WINTRUST_CAFILE at it.
set -euo pipefail
site=$1 version=$2 out=$3
here=$(cd "$(dirname "$0")" && pwd)
outdir=$(cd "$(dirname "$out")" && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

package="$work/Selbetra.WebterminalV2_$version"
cp -r "$site" "$package"
mkdir -p "$package/api/bin"  # git keeps no empty folder
printf '{"Product":"Selbetra.WebterminalV2","Version":"%s","Releasedate":"%s"}\n' "$version" "$(date -u +%Y-%m-%dT00:00:00)" \
  > "$package/Selbetra.Webterminal.Versioninfo.json"
(cd "$work" && python3 -m zipfile -c payload.zip "Selbetra.WebterminalV2_$version")
mcs -nologo -out:"$work/unsigned.exe" -resource:"$work/payload.zip,payload.zip" \
  -r:System.IO.Compression.dll -r:System.IO.Compression.FileSystem.dll "$here/sfx.cs"

if [ ! -f "$outdir/codesign.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Selbetra update package stand-in" \
    -addext extendedKeyUsage=codeSigning -keyout "$outdir/codesign.key" -out "$outdir/codesign.crt" 2>/dev/null
fi
rm -f "$out"
osslsigncode sign -certs "$outdir/codesign.crt" -key "$outdir/codesign.key" -in "$work/unsigned.exe" -out "$out" >/dev/null
