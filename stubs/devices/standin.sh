#!/bin/sh
# Starts the stand-in devices (stand-ins for the kernel's evdev/hidraw nodes, libudev.so.1 and libsteam_api.so,
# see the README), runs CMD with them, then stops them and exits with CMD's status.
# Usage: stubs/devices/standin.sh CMD ARGS...   (JOYSTICK_STANDIN_DIR, if set, is the mount folder to
# use; if the stand-ins are already mounted there, CMD just runs with them)
here=$(cd "$(dirname "$0")" && pwd)
build=$here/build
[ $# -gt 0 ] || { echo "usage: $0 CMD ARGS...  (CMD runs with JOYSTICK_STANDIN_DIR and LD_LIBRARY_PATH set)" >&2; exit 2; }
mkdir -p "$build" || exit 1
for lib in libudev.so.1 libsteam_api.so; do
    src=$here/${lib%%.so*}.c
    if [ ! -e "$build/$lib" ] || [ "$src" -nt "$build/$lib" ]; then
        gcc -O2 -shared -fPIC -Wl,-soname,$lib -o "$build/$lib.$$" "$src" -lpthread && mv -f "$build/$lib.$$" "$build/$lib" || exit 1
    fi
done
ln -sf libudev.so.1 "$build/libudev.so" && ln -sf libudev.so.1 "$build/libudev.so.0" || exit 1
export LD_LIBRARY_PATH="$build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ -n "$JOYSTICK_STANDIN_DIR" ] && mountpoint -q "$JOYSTICK_STANDIN_DIR"; then exec "$@"; fi  # already running

dir=${JOYSTICK_STANDIN_DIR:-$(mktemp -d "${TMPDIR:-/tmp}/joystick-standin.XXXXXX")}
made=$([ -n "$JOYSTICK_STANDIN_DIR" ] && [ -d "$dir" ] || echo yes)
mkdir -p "$dir" || exit 1
setsid /usr/bin/python3 "$here/fuse_devices.py" "$dir" &  # own session: Ctrl-C reaches CMD only
server=$!
cleanup() {
    ! mountpoint -q "$dir" || fusermount -u "$dir" 2>/dev/null || fusermount -uz "$dir"
    wait $server
    [ -z "$made" ] || rmdir "$dir"
}
trap 'cleanup; exit 130' INT TERM
until mountpoint -q "$dir"; do
    kill -0 $server 2>/dev/null || { echo "$0: the device server did not start" >&2; [ -z "$made" ] || rmdir "$dir"; exit 1; }
    sleep 0.05
done

export JOYSTICK_STANDIN_DIR="$dir"
"$@"
status=$?
trap - INT TERM
cleanup
exit $status
