#!/bin/sh
# Starts the 3D desktop on the current display. Mono's registry gets the two values that Windows
# would hold: the desktop folder (SPHERE_DESKTOP, default ~/Desktop, created when missing) and the
# wallpaper image (SPHERE_WALLPAPER, unset by default).
desktop="${SPHERE_DESKTOP:-$HOME/Desktop}"
mkdir -p "$desktop"
registry="$HOME/.mono/registry/CurrentUser"
folders="$registry/software/microsoft/windows/currentversion/explorer/shell folders"
mkdir -p "$folders" "$registry/control panel/desktop"
printf '<values><value name="Desktop" type="string">%s</value></values>\n' "$desktop" > "$folders/values.xml"
if [ -n "$SPHERE_WALLPAPER" ]; then
	printf '<values><value name="Wallpaper" type="string">%s</value></values>\n' "$SPHERE_WALLPAPER"
else
	echo '<values></values>'
fi > "$registry/control panel/desktop/values.xml"
exec mono "$(dirname "$0")/src/bin/Debug/net48/Sphere.exe"
