#!/usr/bin/env bash
# Builds the stand-in for the xBRL-CSV checker (src/, see XbrlCsvConverter.java) into
# DIR/xbrlcsvconverter.jar and links DIR/jdk/bin/java to this machine's java: the two files
# XbrlCsvValidator (XbrlConverter.XbrlCsv) runs from its programmWorkingDirectory, which for the program is its
# own folder, e.g. `build.sh XbrlConverter.App/bin/Debug/net10.0`. DIR defaults to ./bin here.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/bin}"
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT
javac -encoding UTF-8 --release 17 -d "$tmp/classes" "$here"/src/*.java
mkdir -p "$out/jdk/bin"
jar --create --file "$tmp/xbrlcsvconverter.jar" --main-class XbrlCsvConverter -C "$tmp/classes" .
cp "$tmp/xbrlcsvconverter.jar" "$out/.xbrlcsvconverter.jar.$$" && mv -f "$out/.xbrlcsvconverter.jar.$$" "$out/xbrlcsvconverter.jar"
[ -e "$out/jdk/bin/java" ] || ln -s "$(readlink -f "$(command -v java)")" "$out/jdk/bin/java"
