#!/bin/bash
# Stand-in product installation for runs and tests on Linux (Mono): makes the install folder
# from the data files that ship with the code, sets the registry values that point at it in
# Mono's registry files, and lays out the per-session folder and the client's redirected drives.
# Usage: stubs/install-product.sh DIR   (then run the programs with DIR as working directory,
#        HOME=DIR/home and MONO_REGISTRY_PATH=DIR/registry)
# Mono keeps a backslash as part of a file name, so every Windows path the code names
# (C:\wsession\sendtoclient, \\tsclient\..., <installpath>\UserDesktop\files\...) is given
# here as a symlink of that literal name to the real folder.
set -e
dir=$(mkdir -p "$1" && cd "$1" && pwd)
repo=$(cd "$(dirname "$0")/.." && pwd)
inst="$dir/inst"

files="$inst/UserDesktop/files"
mkdir -p "$files/applications/7zip"
cp "$repo/003_Api/data/AppControl.ini" "$files/AppControl.ini"
cp "$repo/003_Api/data/languk.ini" "$files/languk.ini"
cp "$repo/stubs/7z.exe" "$files/applications/7zip/7z.exe"
# <installpath>\UserDesktop\files\... as one name beside the real tree
(cd "$inst" && find UserDesktop -mindepth 1 | while read -r p; do ln -sfn "$p" "${p//\//\\}"; done)

# HKLM in Mono's registry: both roots the code reads
for key in ralleto "digital river"; do
  mkdir -p "$dir/registry/LocalMachine/software/$key"
  printf '<values>\n<value name="installpath"\ntype="string">%s</value>\n</values>\n' "$inst" \
    > "$dir/registry/LocalMachine/software/$key/values.xml"
done
mkdir -p "$dir/home"

# C:\wsession\sendtoclient\<session 0> and the client's drives \\tsclient\C\Users\user\..., \\tsclient\WebFile
mkdir -p "$dir/wsession/sendtoclient/0" "$dir/tsclient/C/Users/user/Desktop" "$dir/tsclient/C/Users/user/Documents" "$dir/tsclient/WebFile"
printf 'C:\\Users\\user\\Desktop\r\n' > "$dir/wsession/sendtoclient/0/clientsideUserDesktopFolder.txt"
cd "$dir"
ln -sfn wsession/sendtoclient 'C:\wsession\sendtoclient'
ln -sfn tsclient '\\tsclient\'
for p in C/Users/user/Desktop C/Users/user/Documents WebFile; do ln -sfn "tsclient/$p" "\\\\tsclient\\${p//\//\\}"; done
