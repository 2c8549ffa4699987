#!/bin/bash
# Installs MapAuthor into its application folder, the ApplicationData\mapauthor\ folder that MapAuthLoader starts
# MapAuthor.exe from (under Mono: $XDG_CONFIG_HOME/mapauthor, else ~/.config/mapauthor):
# the built program and its DLLs, a database made from db/mapauthor.sql when there is none, the temp and samples
# folders, and the art the map control reads (blank placeholders).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
app="${XDG_CONFIG_HOME:-$(getent passwd "$(id -u)" | cut -d: -f6)/.config}/mapauthor"
dotnet build "$here/MapAuthor.csproj" -nologo -v quiet
mkdir -p "$app/temp" "$app/samples"
cp "$here"/bin/Debug/net48/*.dll "$here"/bin/Debug/net48/MapAuthor.exe* "$app/"
[ -f "$app/mapauthor.mdb" ] || sqlite3 "$app/mapauthor.mdb" < "$here/db/mapauthor.sql"
cp -n "$here"/art/* "$app/"
echo "MapAuthor is installed in $app"
