#!/usr/bin/env bash
# Stand-in for the portable music player: a small ext2 image with DID.bin at its root (and, when a
# folder is given, its music files copied in), loop-mounted so that Environment.GetLogicalDrives
# lists it and Syncer.UpdateDrive finds it. Needs root.
#
#   stubs/player.sh connect [MOUNT_POINT] [MUSIC_FOLDER]   (MOUNT_POINT defaults to /media/s9)
#   stubs/player.sh disconnect [MOUNT_POINT]
#
# Disconnecting unmounts the image and removes the mount point, as a player taken away leaves no
# folder behind. The image is kept in PLAYER_IMAGE (default /tmp/s9player.img).
set -euo pipefail
mount_point=${2:-/media/s9}
image=${PLAYER_IMAGE:-/tmp/s9player.img}

case "${1:-}" in
  connect)
    staging=$(mktemp -d)
    touch "$staging/DID.bin"
    if [ -n "${3:-}" ]; then cp -r "$3"/. "$staging"/; fi
    size_mb=$(( $(du -sm "$staging" | cut -f1) + 32 ))
    rm -f "$image"
    truncate -s "${size_mb}M" "$image"
    mkfs.ext2 -q -F -d "$staging" "$image"
    rm -rf "$staging"
    mkdir -p "$mount_point"
    mount -o loop "$image" "$mount_point"
    ;;
  disconnect)
    umount "$mount_point"
    rmdir "$mount_point"
    ;;
  *)
    echo "usage: $0 connect [MOUNT_POINT] [MUSIC_FOLDER] | disconnect [MOUNT_POINT]" >&2
    exit 2
    ;;
esac
