#!/usr/bin/env bash
# Starts the telephony check tool under Mono: builds it if needed, writes the stand-ins' dialing
# location into the registry and creates the tool's key, starts the FTP server that receives the
# logs (Debian's python3-pyftpdlib, with the server, port, user and password of the tool's settings
# file; files land in FTP_FOLDER, default /tmp/telephony-ftp), and stops it when the window closes.
set -e
here=$(cd "$(dirname "$0")" && pwd)
bin=$here/bin/Debug/net48
dotnet build "$here" -nologo -v q >/dev/null
bash "$here/../stubs/location.sh" 'Software\ALVORIA\TAPI2CallOut'
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$bin/ALVORIA.TI.TAPI2CallOut.exe.config"; }
folder=${FTP_FOLDER:-/tmp/telephony-ftp}
mkdir -p "$folder"
/usr/bin/python3 -m pyftpdlib -i "$(setting ftpServer)" -p "$(setting ftpPort)" -u "$(setting ftpUser)" -P "$(setting ftpPassword)" -d "$folder" -w >/dev/null 2>&1 &
ftp=$!
trap 'kill $ftp' EXIT
cd "$bin"
MONO_IOMAP=all mono ALVORIA.TI.TAPI2CallOut.exe
