#!/bin/bash
# Stand-in for the way Windows starts a .NET program: as a process named after the program.
# Mono runs every program as "mono", so a program that looks for other instances of itself by
# process name (Process.GetProcessesByName) would never find one. This runs the program in a
# copy of Mono named after it.
# Usage: stubs/mono-run.sh PROGRAM.exe [ARGUMENTS...]
set -e
exe=$1; shift
name=$(basename "$exe" .exe)
hostdir=${TMPDIR:-/tmp}/security-mono
host="$hostdir/$name"
if ! cmp -s "$host" "$(readlink -f "$(command -v mono)")"; then
  mkdir -p "$hostdir"
  cp "$(readlink -f "$(command -v mono)")" "$host.$$" && mv -f "$host.$$" "$host"
fi
exec "$host" "$exe" "$@"
