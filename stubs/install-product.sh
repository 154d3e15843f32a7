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
cp "$repo/003_Api/data/AppControl.ini" "$repo/003_Api/data/languk.ini" "$files/"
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
# JWTS portsvce: the local API service's port (stubs/LocalApiService listens on it)
mkdir -p "$dir/registry/LocalMachine/software/ralleto/jwts"
printf '<values>\n<value name="portsvce"\ntype="int">%s</value>\n</values>\n' "${API_PORT:-19955}" > "$dir/registry/LocalMachine/software/ralleto/jwts/values.xml"
# server.key: this server's key, which the product makes at first use with a Windows file ACL (Mono has none)
head -c 24 /dev/urandom | base64 | tr -d '+/=' > "$inst/server.key"

# C:\wsession\sendtoclient\<session 0> and the client's drives \\tsclient\C\Users\user\..., \\tsclient\WebFile
mkdir -p "$dir/wsession/sendtoclient/0" "$dir/tsclient/C/Users/user/Desktop" "$dir/tsclient/C/Users/user/Documents" "$dir/tsclient/WebFile"
printf 'C:\\Users\\user\\Desktop\r\n' > "$dir/wsession/sendtoclient/0/clientsideUserDesktopFolder.txt"
cd "$dir"
ln -sfn wsession/sendtoclient 'C:\wsession\sendtoclient'
ln -sfn tsclient '\\tsclient\'
for p in C/Users/user/Desktop C/Users/user/Documents WebFile; do ln -sfn "tsclient/$p" "\\\\tsclient\\${p//\//\\}"; done

# --wine: the same installation for the web portal under Wine, in the prefix DIR/wine: the registry
# values under HKLM\SOFTWARE\RalleTo (install path, the portal's public and local ports, the local
# API service's port), the web root and the client web server's headers, and the admin tool.
[ "${2:-}" = "--wine" ] || exit 0
export WINEPREFIX="$dir/wine" WINEDEBUG=-all
mkdir -p "$inst/Clients/webserver" "$inst/Clients/www/software/html5"
for d in ConnectionClient download5 print5 prints RemoteAppClient templates; do mkdir -p "$inst/Clients/www/$d"; done
printf 'W.lang = "as_browser";\n' > "$inst/Clients/www/software/html5/settings.js"
printf 'X-Content-Type-Options=nosniff\n' > "$inst/Clients/webserver/headers.bin"
x86_64-w64-mingw32-gcc -O2 -o "$files/AdminTool.exe" "$repo/stubs/win/AdminTool.c"
winpath="Z:${inst//\//\\\\}"
cat > "$dir/install.reg" <<REG
REGEDIT4

[HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo]
"installpath"="$winpath"

[HKEY_LOCAL_MACHINE\\SOFTWARE\\Digital River]
"installpath"="$winpath"

[HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo\\JWTS]
"portwebportal"=dword:$(printf %08x "${WEBPORTAL_PORT:-8080}")
"portwebportallocal"=dword:$(printf %08x "${WEBPORTAL_LOCAL_PORT:-8081}")
"portsvce"=dword:$(printf %08x "${API_PORT:-19955}")
REG
# no Mono or Gecko installer for Wine: the portal brings its own runtime
# the prefix's user folders (Desktop, Documents, ...) go to DIR/home, not the machine's own home
HOME="$dir/home" WINEDLLOVERRIDES="mscoree,mshtml=" wineboot -i >/dev/null 2>&1
wine regedit /S "$dir/install.reg" >/dev/null 2>&1
wineserver -w
