# Lists the board stand-in, /dev/ttyUSB0, as the one serial port: runs the command given
# in a private mount namespace whose /sys/class/tty names only ttyUSB0 (needs root).
exec unshare -m sh -c 'mount -t tmpfs none /sys/class/tty &&
    mkdir -p /sys/class/tty/ttyUSB0/device/tty && exec "$@"' plug "$@"
