# Stand-in for the 5R7529 board, a device: answers contolCom's frames on a pseudo-terminal.
# python3 stubs/board.py LINK BAUD [MODADR=VALUE]...
import os, signal, sys, termios, tty

link, baud = sys.argv[1], getattr(termios, "B" + sys.argv[2])
regs = {"000000": "1d69"}  # 7529, the ID that PortFind asks for
regs.update(a.split("=", 1) for a in sys.argv[3:])


def checksum(s):
    return "%02x" % (sum(map(ord, s)) % 256)


master, slave = os.openpty()
tty.setraw(slave)
if os.path.islink(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
print(link, flush=True)
try:
    buf = ""
    while True:
        buf += os.read(master, 256).decode("latin-1")
        while "\r" in buf:
            frame, buf = buf.split("\r", 1)
            frame = frame[frame.rfind("*") + 1:]
            key, sent = frame[:-2], frame[-2:]
            speed = termios.tcgetattr(slave)[5]
            if sent == checksum(key) and speed == baud and key in regs:
                value = regs[key]
                os.write(master, ("*" + value + checksum(value) + "^").encode())
finally:
    os.remove(link)
