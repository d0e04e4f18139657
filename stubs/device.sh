#!/bin/sh
# Stand-in for a FENNOBEX Lumina device: writes a firmware image and, given a mount point, makes its folder a drive.
# usage: device.sh MAJOR.MINOR FILE [MOUNTPOINT]
# The image is 0x100 zero bytes, then the ident that Devices.cs and frmMain read: "Lumina", major digit, minor digit.
# With MOUNTPOINT (as root) the folder holding FILE is bind-mounted there, where DriveInfo.GetDrives lists it.
set -e
head -c 256 /dev/zero > "$2"
printf 'Lumina%s%s' "${1%.*}" "${1#*.}" >> "$2"
if [ -n "$3" ]; then
    mkdir -p "$3"
    mount --bind "$(dirname "$2")" "$3"
fi
