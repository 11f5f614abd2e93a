#!/usr/bin/python3
# Stand-in for the kernel's game controller nodes: evdev `dev/input/eventN` and hidraw `dev/hidrawN`, served
# by a FUSE file system (Debian python3-fusepy), with `control` (line commands that plug/unplug devices and
# set their values), `log` (what the program did to the devices), `commands` (control lines accepted so far)
# and `devices` (the sysfs-like node list the stand-in libudev.so.1 reads). Commands and log lines: see the
# README (stand-in devices). Usage: fuse_devices.py MOUNTDIR (stays in the foreground; unmount to stop).
#
# FUSE passes only "restricted" ioctls (the kernel copies _IOC_SIZE(cmd) bytes in for _IOW, out for _IOR):
# - EVIOCSFF cannot write the new effect id back into the caller's struct ff_effect, so the caller keeps
#   id -1. An upload with id -1 updates the effect this open file uploaded last (the lowest free id from 0
#   the first time), and an EV_FF play/stop event with code -1 (0xffff) means that same effect.
# - EVIOCRMFF passes the id itself as the argument, which FUSE would copy from as a pointer: not served.
import errno, os, shlex, stat, struct, sys, threading, time
from collections import deque
import ctypes
import fusepy
from fusepy import FUSE, Operations, FuseOSError

EV_SYN, EV_KEY, EV_REL, EV_ABS, EV_FF, FF_RUMBLE, MAX_EFFECTS = 0, 1, 2, 3, 21, 80, 16
NBITS = {0: 32, EV_KEY: 768, EV_REL: 16, EV_ABS: 64, 4: 8, 5: 17, 0x11: 16, 0x12: 8, 0x14: 2, EV_FF: 128}
EVENT = struct.Struct('@llHHi')  # struct input_event
LONG = ctypes.sizeof(ctypes.c_long)


def num(s):
    return int(s, 0)


def bits(codes, nbits):  # a kernel bitmap (array of longs) as bytes
    b = bytearray(-(-nbits // (8 * LONG)) * LONG)
    for c in codes:
        b[c // 8] |= 1 << c % 8
    return bytes(b)


def sysfs_bits(codes, nbits):  # sysfs capabilities/*: hex longs, most significant first
    b = bits(codes, nbits)
    w = [int.from_bytes(b[i:i + LONG], 'little') for i in range(0, len(b), LONG)]
    while len(w) > 1 and not w[-1]:
        w.pop()
    return ' '.join('%x' % x for x in reversed(w))


class Device:
    def __init__(s, ident, n, hidraw, o):
        clean = lambda v: v.replace('\t', ' ').replace('\n', ' ')
        s.id, s.n, s.hidraw = ident, n, hidraw
        s.name, s.uniq, s.manufacturer = clean(o.get('name', ident)), clean(o.get('uniq', '')), clean(o.get('manufacturer', ''))
        s.vendor, s.product, s.version = (num(o.get(k, '0')) for k in ('vendor', 'product', 'version'))
        s.bus = {'usb': 3, 'bluetooth': 5}[o.get('bus', 'usb')]
        s.phys = 'standin-%d/input0' % n
        s.keys = {num(k) for k in o.get('keys', '').split(',') if k}
        s.abs = {}  # code -> struct input_absinfo: value, min, max, fuzz, flat, resolution
        for a in filter(None, o.get('abs', '').split(',')):
            f = [num(x) for x in a.split(':')] + [0, 0]
            s.abs[f[0]] = [min(max(0, f[1]), f[2]), f[1], f[2], f[3], f[4], 0]
        for h in range(int(o.get('hats', '0'))):
            s.abs[16 + 2 * h] = [0, -1, 1, 0, 0, 0]
            s.abs[17 + 2 * h] = [0, -1, 1, 0, 0, 0]
        s.rel = {num(r) for r in o.get('rel', '').split(',') if r}
        s.ff = {FF_RUMBLE} if o.get('ff', '0') == '1' else set()
        s.desc = bytes.fromhex(o['hid']) if 'hid' in o else None
        s.evbits = {EV_SYN} | {t for t, c in ((EV_KEY, s.keys), (EV_REL, s.rel), (EV_ABS, s.abs), (EV_FF, s.ff)) if c}
        s.pressed, s.effects, s.files, s.gone = set(), {}, [], False  # effects: id -> owning open file

    def codes(s, ev):
        return {0: s.evbits, EV_KEY: s.keys, EV_REL: s.rel, EV_ABS: s.abs, EV_FF: s.ff}.get(ev, ())

    def nodes(s, root):  # sysfs-like nodes: (syspath, subsystem, devtype, devnode, sysattrs, properties)
        n, hexid = s.n, lambda v: '%04x' % v
        if s.bus == 5:
            top = '/sys/devices/standin/bluetooth/hci0/hci0:%d' % n
            yield top, 'bluetooth', 'link', '', {'address': s.uniq}, {}
        else:
            usb = '/sys/devices/standin/usb1/1-%d' % n
            yield usb, 'usb', 'usb_device', '', {'idVendor': hexid(s.vendor), 'idProduct': hexid(s.product), 'bcdDevice': hexid(s.version),
                                                 'manufacturer': s.manufacturer, 'product': s.name, 'serial': s.uniq}, {}
            top = usb + '/1-%d:1.0' % n
            yield top, 'usb', 'usb_interface', '', {'bInterfaceNumber': '00'}, {}
        if s.desc is not None:
            top += '/%04X:%04X:%04X.%04X' % (s.bus, s.vendor, s.product, n + 1)
            yield top, 'hid', '', '', {}, {'HID_ID': '%04X:%08X:%08X' % (s.bus, s.vendor, s.product), 'HID_NAME': s.name, 'HID_UNIQ': s.uniq, 'HID_PHYS': s.phys}
            node = '%s/dev/hidraw%d' % (root, s.hidraw)
            yield top + '/hidraw/hidraw%d' % s.hidraw, 'hidraw', '', node, {}, {'DEVNAME': node}
        top += '/input/input%d' % n
        attrs = {'name': s.name, 'phys': s.phys, 'uniq': s.uniq, 'id/bustype': hexid(s.bus), 'id/vendor': hexid(s.vendor),
                 'id/product': hexid(s.product), 'id/version': hexid(s.version)}
        for cap, ev in (('ev', 0), ('key', EV_KEY), ('rel', EV_REL), ('abs', EV_ABS), ('msc', 4), ('led', 0x11), ('snd', 0x12), ('sw', 5), ('ff', EV_FF)):
            attrs['capabilities/' + cap] = sysfs_bits(s.codes(ev), NBITS[ev])
        props = {'ID_INPUT': '1'}
        if any(0x120 <= k < 0x140 or 0x2c0 <= k < 0x2e8 for k in s.keys):  # BTN_JOYSTICK, BTN_GAMEPAD, BTN_TRIGGER_HAPPY
            props['ID_INPUT_JOYSTICK'] = '1'
        yield top, 'input', '', '', attrs, props
        node = '%s/dev/input/event%d' % (root, n)
        yield top + '/event%d' % n, 'input', '', node, {}, dict(props, DEVNAME=node)


class OpenFile:
    def __init__(s, kind, dev):
        s.kind, s.dev, s.q, s.effect, s.buf, s.snap = kind, dev, deque(), None, b'', b''


class Standin(Operations):
    use_ns = True

    def __init__(s, root):
        s.root, s.devs, s.files, s.next = root, {}, {}, [0, 0, 1]  # next event/input N, hidraw N, file handle
        s.log, s.commands, s.cond = bytearray(), bytearray(), threading.Condition()

    def lookup(s, path):
        if path in ('/', '/dev', '/dev/input'):
            return 'dir', None
        if path[1:] in ('control', 'log', 'commands', 'devices'):
            return path[1:], None
        for d in s.devs.values():
            if path == '/dev/input/event%d' % d.n:
                return 'event', d
            if d.desc is not None and path == '/dev/hidraw%d' % d.hidraw:
                return 'hidraw', d
        raise FuseOSError(errno.ENOENT)

    def getattr(s, path, fh=None):
        with s.cond:
            kind = s.lookup(path)[0]
        now = time.time_ns()
        mode = stat.S_IFDIR | 0o755 if kind == 'dir' else stat.S_IFREG | 0o666
        return dict(st_mode=mode, st_nlink=2 if kind == 'dir' else 1, st_size=0, st_atime=now, st_mtime=now, st_ctime=now)

    def readdir(s, path, fh):
        with s.cond:
            if path == '/':
                names = ['control', 'log', 'commands', 'devices', 'dev']
            elif path == '/dev':
                names = ['input'] + ['hidraw%d' % d.hidraw for d in s.devs.values() if d.desc is not None]
            else:
                names = ['event%d' % d.n for d in s.devs.values()]
        return ['.', '..'] + names

    def truncate(s, path, length, fh=None):
        return 0

    def open(s, path, fi):
        with s.cond:
            kind, dev = s.lookup(path)
            f = OpenFile(kind, dev)
            if kind == 'devices':
                f.snap = s.device_list()
            if dev:
                dev.files.append(f)
            fi.fh, s.next[2] = s.next[2], s.next[2] + 1
            s.files[fi.fh] = f
        return 0

    def release(s, path, fi):
        with s.cond:
            f = s.files.pop(fi.fh)
            if f.kind == 'control' and f.buf.strip():
                s.control(f, b'\n')
            if f.dev:
                f.dev.files.remove(f)
                for e in [e for e, o in f.dev.effects.items() if o is f]:
                    del f.dev.effects[e]  # as evdev's flush: a file's effects go with it
        return 0

    def read(s, path, size, offset, fi):
        with s.cond:
            f = s.files[fi.fh]
            if f.kind in ('log', 'commands', 'devices'):
                return bytes({'log': s.log, 'commands': s.commands, 'devices': f.snap}[f.kind][offset:offset + size])
            if f.kind == 'control':
                raise FuseOSError(errno.EBADF)
            if f.kind == 'event' and size < EVENT.size:
                raise FuseOSError(errno.EINVAL)
            while not f.q:
                if f.dev.gone:
                    raise FuseOSError(errno.ENODEV)
                if fi.flags & os.O_NONBLOCK:
                    raise FuseOSError(errno.EAGAIN)
                if fusepy._libfuse.fuse_interrupted():
                    raise FuseOSError(errno.EINTR)
                s.cond.wait(0.2)
            if f.kind == 'hidraw':
                return f.q.popleft()[:size]
            return b''.join(f.q.popleft() for _ in range(min(len(f.q), size // EVENT.size)))

    def write(s, path, data, offset, fi):
        with s.cond:
            f = s.files[fi.fh]
            if f.kind == 'control':
                return s.control(f, data)
            if f.kind not in ('event', 'hidraw'):
                raise FuseOSError(errno.EBADF)
            d = f.dev
            if d.gone:
                raise FuseOSError(errno.ENODEV)
            if f.kind == 'hidraw':
                s.note('output %s %s' % (d.id, data.hex()))
                return len(data)
            if len(data) < EVENT.size:
                raise FuseOSError(errno.EINVAL)
            for i in range(0, len(data) - EVENT.size + 1, EVENT.size):
                _, _, typ, code, value = EVENT.unpack_from(data, i)
                if typ == EV_FF:
                    s.note('play %s effect=%d value=%d' % (d.id, f.effect if code == 0xffff and f.effect is not None else code, value))
            return len(data) // EVENT.size * EVENT.size

    def ioctl(s, path, cmd, arg, fi, flags, data):
        size, typ, nr = cmd >> 16 & 0x3fff, cmd >> 8 & 0xff, cmd & 0xff

        def out(b, ret=None):  # the whole out area is copied back: fill it
            ctypes.memmove(data, b[:size].ljust(size, b'\0'), size)
            return min(len(b), size) if ret is None else ret
        with s.cond:
            f = s.files[fi.fh]
            d = f.dev
            if d is None or f.kind != {0x45: 'event', 0x48: 'hidraw'}.get(typ):
                raise FuseOSError(errno.ENOTTY)
            if d.gone:
                raise FuseOSError(errno.ENODEV)
            strings = {0x06: d.name, 0x07: d.phys, 0x08: d.uniq} if typ == 0x45 else {0x04: d.name, 0x05: d.phys, 0x08: d.uniq}
            if nr in strings:  # EVIOCGNAME/PHYS/UNIQ, HIDIOCGRAWNAME/PHYS/UNIQ
                return out(strings[nr].encode() + b'\0')
            if typ == 0x48:
                if nr == 0x01:  # HIDIOCGRDESCSIZE
                    return out(struct.pack('i', len(d.desc)), 0)
                if nr == 0x02:  # HIDIOCGRDESC
                    return out(struct.pack('I', len(d.desc)) + d.desc, 0)
                if nr == 0x03:  # HIDIOCGRAWINFO
                    return out(struct.pack('IHH', d.bus, d.vendor, d.product), 0)
                if nr == 0x07:  # HIDIOCGFEATURE(len): byte 0 in is the report id
                    rid = ctypes.string_at(data, 1)[0]
                    s.note('feature %s %d' % (d.id, rid))
                    return out(bytes([rid]), size)
                raise FuseOSError(errno.EINVAL)
            if nr == 0x01:  # EVIOCGVERSION
                return out(struct.pack('i', 0x010001), 0)
            if nr == 0x02:  # EVIOCGID
                return out(struct.pack('HHHH', d.bus, d.vendor, d.product, d.version), 0)
            if nr == 0x09:  # EVIOCGPROP
                return out(bits((), 32))
            if 0x18 <= nr <= 0x1b:  # EVIOCGKEY, EVIOCGLED, EVIOCGSND, EVIOCGSW
                return out(bits(d.pressed if nr == 0x18 else (), (768, 16, 8, 17)[nr - 0x18]))
            if 0x20 <= nr < 0x40:  # EVIOCGBIT(ev)
                return out(bits(d.codes(nr - 0x20), NBITS.get(nr - 0x20, 0)))
            if 0x40 <= nr < 0x80 and d.abs:  # EVIOCGABS(code)
                return out(struct.pack('6i', *d.abs.get(nr - 0x40, [0] * 6)), 0)
            if nr == 0x80:  # EVIOCSFF
                typ, eid = struct.unpack_from('Hh', ctypes.string_at(data, 4))
                strong, weak = struct.unpack_from('HH', ctypes.string_at(data, 20), 16)
                if not d.ff:
                    raise FuseOSError(errno.ENOSYS)
                if typ != FF_RUMBLE:
                    raise FuseOSError(errno.EINVAL)
                if eid == -1 and f.effect in d.effects:
                    eid = f.effect
                elif eid == -1:
                    eid = next((i for i in range(MAX_EFFECTS) if i not in d.effects), None)
                    if eid is None:
                        raise FuseOSError(errno.ENOSPC)
                elif d.effects.get(eid) is not f:
                    raise FuseOSError(errno.EINVAL)
                d.effects[eid], f.effect = f, eid
                s.note('rumble %s effect=%d strong=%d weak=%d' % (d.id, eid, strong, weak))
                return 0
            if nr == 0x84:  # EVIOCGEFFECTS
                return out(struct.pack('i', MAX_EFFECTS if d.ff else 0), 0)
            raise FuseOSError(errno.EINVAL)

    # control commands

    def note(s, line):
        s.log += (line + '\n').encode()

    def control(s, f, data):
        f.buf += data
        *lines, f.buf = f.buf.split(b'\n')
        for line in lines:
            line = line.decode().strip()
            if line:
                try:
                    s.command(line)
                except (ValueError, KeyError, IndexError) as e:
                    print('control: %r: %s' % (line, e), file=sys.stderr)
                    raise FuseOSError(errno.EINVAL)
                s.commands += (line + '\n').encode()
        return len(data)

    def command(s, line):
        if line.split()[0] == 'note':
            return s.note(line[4:].strip())
        w = shlex.split(line)
        if w[0] == 'reset':
            for ident in list(s.devs):
                s.command('unplug ' + ident)
            s.log.clear()
            return
        if w[0] == 'plug':
            if w[1] in s.devs:
                raise ValueError('already plugged')
            o = dict(x.split('=', 1) for x in w[2:])
            d = Device(w[1], s.next[0], s.next[1], o)
            s.devs[w[1]] = d
            s.next[0] += 1
            s.next[1] += d.desc is not None
            return
        if w[0] not in ('unplug', 'key', 'abs', 'hat', 'rel', 'report'):
            raise ValueError('unknown command')
        if w[1] not in s.devs:
            raise ValueError('no device ' + w[1])
        d = s.devs[w[1]]
        if w[0] == 'unplug':
            del s.devs[w[1]]
            d.gone = True
        elif w[0] == 'key':
            code, value = num(w[2]), num(w[3])
            if code not in d.keys:
                raise ValueError('no such key')
            (d.pressed.add if value else d.pressed.discard)(code)
            s.queue(d, [(EV_KEY, code, value)])
        elif w[0] in ('abs', 'hat'):
            pairs = [(num(w[2]), num(w[3]))] if w[0] == 'abs' else [(16 + 2 * num(w[2]), num(w[3])), (17 + 2 * num(w[2]), num(w[4]))]
            for code, value in pairs:
                d.abs[code][0] = value
            s.queue(d, [(EV_ABS, code, value) for code, value in pairs])
        elif w[0] == 'rel':
            if num(w[2]) not in d.rel:
                raise ValueError('no such rel axis')
            s.queue(d, [(EV_REL, num(w[2]), num(w[3]))])
        elif w[0] == 'report':
            if d.desc is None:
                raise ValueError('no hidraw node')
            report = bytes.fromhex(w[2])
            for f in d.files:
                if f.kind == 'hidraw':
                    f.q.append(report)
                    while len(f.q) > 64:  # hidraw keeps the newest 64 reports of a reader
                        f.q.popleft()
        s.cond.notify_all()

    def queue(s, d, events):
        sec, ns = divmod(time.time_ns(), 10 ** 9)
        recs = [EVENT.pack(sec, ns // 1000, *e) for e in events + [(EV_SYN, 0, 0)]]
        for f in d.files:
            if f.kind == 'event':
                f.q.extend(recs)
                while len(f.q) > 1024:
                    f.q.popleft()

    def device_list(s):
        lines = ['\t'.join([p, sub, dt, node] + ['a:%s=%s' % kv for kv in a.items()] + ['p:%s=%s' % kv for kv in pr.items()])
                 for d in s.devs.values() for p, sub, dt, node, a, pr in d.nodes(s.root)]
        return ''.join(l + '\n' for l in lines).encode()


if __name__ == '__main__':
    root = os.path.abspath(sys.argv[1])
    FUSE(Standin(root), root, foreground=True, raw_fi=True, direct_io=True, attr_timeout=0, entry_timeout=0,
         negative_timeout=0, fsname='joystick-standin')
