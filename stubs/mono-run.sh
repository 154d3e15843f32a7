#!/bin/bash
# Stand-in for the way Windows starts a .NET program: as a process named after the program,
# with the Windows DLLs it calls.
# - Mono runs every program as "mono", so a program that looks for other instances of itself by
#   process name (Process.GetProcessesByName) would never find one. This runs the program in a
#   copy of Mono named after it.
# - Each stubs/native/<dll>.c stands in for the Windows DLL of that name: it is built here with
#   gcc when missing or older than its source, and mapped by Mono's dllmap (MONO_CONFIG): the whole
#   DLL, or only the functions its "entries:" line names.
# Usage: stubs/mono-run.sh PROGRAM.exe [ARGUMENTS...]
set -e
exe=$1; shift
name=$(basename "$exe" .exe)
stubs=$(cd "$(dirname "$0")" && pwd)
hostdir=${TMPDIR:-/tmp}/security-mono
host="$hostdir/$name"
mono=$(readlink -f "$(command -v mono)")
mkdir -p "$hostdir"
if ! cmp -s "$host" "$mono"; then
  cp "$mono" "$host.$$" && mv -f "$host.$$" "$host"
fi

maps=""
for src in "$stubs"/native/*.c; do
  [ -e "$src" ] || continue
  dll=$(basename "$src" .c)
  lib="$hostdir/lib$dll.so"
  if [ ! "$lib" -nt "$src" ]; then
    # a line "link: ..." in the source names the libraries it needs
    gcc -shared -fPIC -O2 -o "$lib.$$" "$src" $(sed -n 's/^.*link: *//p' "$src") && mv -f "$lib.$$" "$lib"
  fi
  # a line "entries: ..." maps only the functions named there (for a DLL that Mono maps itself)
  entries=$(sed -n 's/^.*entries: *//p' "$src")
  if [ -n "$entries" ]; then
    maps="$maps	<dllmap dll=\"i:$dll.dll\">"
    for f in $entries; do maps="$maps<dllentry dll=\"$lib\" name=\"$f\" target=\"$f\"/>"; done
    maps="$maps</dllmap>\n"
  else
    maps="$maps	<dllmap dll=\"i:$dll.dll\" target=\"$lib\" os=\"!windows\"/>\n"
  fi
done
config="$hostdir/mono.config"
sed "s|</configuration>|$maps</configuration>|" /etc/mono/config > "$config.$$" && mv -f "$config.$$" "$config"
export MONO_CONFIG="$config"
exec "$host" "$exe" "$@"
