/* Stand-in for libudev.so.1 (systemd's libudev): only the calls the plug-in makes (src/LibudevLoader.cs,
   src/JoystickDeviceMonitor.cs). The devices are the stand-in device server's (fuse_devices.py) node list,
   $JOYSTICK_STANDIN_DIR/devices, one sysfs-like node a line:
     syspath TAB subsystem TAB devtype TAB devnode {TAB a:SYSATTR=value | TAB p:PROPERTY=value}
   A device's parent is the nearest node whose syspath leads its own, as in sysfs. The monitor's fd is the
   read end of a pipe that a thread writes to when it sees a node come ("add") or go ("remove") in that list. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <fnmatch.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <unistd.h>

struct udev { int refs; };
struct udev_list_entry { struct udev_list_entry *next; char *name, *value; };
struct udev_device { int refs, n; struct udev_device *parent, *next; char *line, **f; const char *sysname, *sysnum, *action; };
struct udev_enumerate { int nsubsys, nsysname, nprop; char *subsys[8], *sysname[8], *prop[8], *propval[8], *parent; struct udev_list_entry *list; };
struct udev_monitor { int fds[2]; char subsys[64], devtype[64]; char *seen; struct udev_device *queue; pthread_mutex_t lock; pthread_t thread; volatile int stop; };

static char *read_list(void) {
    const char *dir = getenv("JOYSTICK_STANDIN_DIR");
    char path[4096];
    size_t len = 0, cap = 65536;
    char *buf = malloc(cap + 1);
    ssize_t n;
    snprintf(path, sizeof path, "%s/devices", dir ? dir : "");
    int fd = dir ? open(path, O_RDONLY | O_CLOEXEC) : -1;
    while (fd >= 0 && (n = read(fd, buf + len, cap - len)) > 0)
        if ((len += n) == cap) buf = realloc(buf, (cap *= 2) + 1);
    if (fd >= 0) close(fd);
    buf[len] = 0;
    return buf;
}

/* the line of `list` whose syspath is `syspath` (its length in *len), or NULL */
static const char *find_line(const char *list, const char *syspath, size_t *len) {
    size_t n = strlen(syspath);
    for (const char *l = list; *l; l += *len + (l[*len] == '\n')) {
        *len = strcspn(l, "\n");
        if (strncmp(l, syspath, n) == 0 && l[n] == '\t') return l;
    }
    return NULL;
}

static struct udev_device *new_device(const char *line, size_t len) {
    struct udev_device *d = calloc(1, sizeof *d);
    d->refs = 1;
    d->line = strndup(line, len);
    for (char *p = d->line; p; p = strchr(p, '\t')) p++, d->n++;
    d->f = calloc(d->n + 4, sizeof *d->f);
    d->n = 0;
    for (char *p = d->line; p; p = strchr(p, '\t')) {
        if (d->n) *p++ = 0;
        d->f[d->n++] = p;
    }
    for (int i = d->n; i < 4; i++) d->f[i] = "";
    d->sysname = strrchr(d->f[0], '/') ? strrchr(d->f[0], '/') + 1 : d->f[0];
    const char *s = d->sysname + strlen(d->sysname);
    while (s > d->sysname && s[-1] >= '0' && s[-1] <= '9') s--;
    d->sysnum = *s ? s : NULL;
    return d;
}

static const char *field(struct udev_device *d, char kind, const char *name) {
    size_t n = strlen(name);
    for (int i = 4; d && i < d->n; i++)
        if (d->f[i][0] == kind && d->f[i][1] == ':' && strncmp(d->f[i] + 2, name, n) == 0 && d->f[i][2 + n] == '=')
            return d->f[i] + 3 + n;
    return NULL;
}

/* context */
struct udev *udev_new(void) { struct udev *u = calloc(1, sizeof *u); u->refs = 1; return u; }
struct udev *udev_unref(struct udev *u) { if (u && --u->refs == 0) free(u); return NULL; }

/* list entries */
struct udev_list_entry *udev_list_entry_get_next(struct udev_list_entry *e) { return e ? e->next : NULL; }
const char *udev_list_entry_get_name(struct udev_list_entry *e) { return e ? e->name : NULL; }
const char *udev_list_entry_get_value(struct udev_list_entry *e) { return e ? e->value : NULL; }

/* devices */
struct udev_device *udev_device_new_from_syspath(struct udev *u, const char *syspath) {
    char *list = read_list();
    size_t len;
    const char *line = syspath ? find_line(list, syspath, &len) : NULL;
    struct udev_device *d = line ? new_device(line, len) : NULL;
    free(list);
    return d;
}

struct udev_device *udev_device_unref(struct udev_device *d) {
    if (d && --d->refs == 0) {
        udev_device_unref(d->parent);
        free(d->f);
        free(d->line);
        free(d);
    }
    return NULL;
}

/* the parent belongs to the device (not ref'd for the caller) */
struct udev_device *udev_device_get_parent(struct udev_device *d) {
    if (!d || d->parent) return d ? d->parent : NULL;
    char *list = read_list(), *path = strdup(d->f[0]), *slash;
    size_t len;
    const char *line = NULL;
    while (!line && (slash = strrchr(path, '/')) && slash != path) {
        *slash = 0;
        line = find_line(list, path, &len);
    }
    if (line) d->parent = new_device(line, len);
    free(path);
    free(list);
    return d->parent;
}

const char *udev_device_get_syspath(struct udev_device *d) { return d ? d->f[0] : NULL; }
const char *udev_device_get_sysname(struct udev_device *d) { return d ? d->sysname : NULL; }
const char *udev_device_get_sysnum(struct udev_device *d) { return d ? d->sysnum : NULL; }
const char *udev_device_get_subsystem(struct udev_device *d) { return d && *d->f[1] ? d->f[1] : NULL; }
const char *udev_device_get_devtype(struct udev_device *d) { return d && *d->f[2] ? d->f[2] : NULL; }
const char *udev_device_get_devnode(struct udev_device *d) { return d && *d->f[3] ? d->f[3] : NULL; }
const char *udev_device_get_action(struct udev_device *d) { return d ? d->action : NULL; }
const char *udev_device_get_sysattr_value(struct udev_device *d, const char *name) { return field(d, 'a', name); }
const char *udev_device_get_property_value(struct udev_device *d, const char *name) { return field(d, 'p', name); }
int udev_device_get_is_initialized(struct udev_device *d) { return d != NULL; }

/* what SDL2's udev support also looks up (its haptic subsystem always starts it) */
struct udev_device *udev_device_get_parent_with_subsystem_devtype(struct udev_device *d, const char *subsystem, const char *devtype) {
    while ((d = udev_device_get_parent(d)) && (strcmp(d->f[1], subsystem) || (devtype && strcmp(d->f[2], devtype)))) {
    }
    return d;
}
dev_t udev_device_get_devnum(struct udev_device *d) { return 0; } /* the stand-in nodes have no device numbers */
struct udev_device *udev_device_new_from_devnum(struct udev *u, char type, dev_t devnum) { return NULL; }

/* enumerate */
struct udev_enumerate *udev_enumerate_new(struct udev *u) { return calloc(1, sizeof(struct udev_enumerate)); }

static void free_entries(struct udev_enumerate *e) {
    for (struct udev_list_entry *l = e->list, *next; l; l = next) {
        next = l->next;
        free(l->name);
        free(l);
    }
    e->list = NULL;
}

struct udev_enumerate *udev_enumerate_unref(struct udev_enumerate *e) {
    if (!e) return NULL;
    free_entries(e);
    for (int i = 0; i < e->nsubsys; i++) free(e->subsys[i]);
    for (int i = 0; i < e->nsysname; i++) free(e->sysname[i]);
    for (int i = 0; i < e->nprop; i++) free(e->prop[i]), free(e->propval[i]);
    free(e->parent);
    free(e);
    return NULL;
}

int udev_enumerate_add_match_subsystem(struct udev_enumerate *e, const char *s) {
    if (!e || !s || e->nsubsys == 8) return -1;
    e->subsys[e->nsubsys++] = strdup(s);
    return 0;
}

int udev_enumerate_add_match_sysname(struct udev_enumerate *e, const char *s) {
    if (!e || !s || e->nsysname == 8) return -1;
    e->sysname[e->nsysname++] = strdup(s);
    return 0;
}

int udev_enumerate_add_match_property(struct udev_enumerate *e, const char *property, const char *value) {
    if (!e || !property || e->nprop == 8) return -1;
    e->prop[e->nprop] = strdup(property);
    e->propval[e->nprop++] = strdup(value ? value : "*");
    return 0;
}

int udev_enumerate_add_match_parent(struct udev_enumerate *e, struct udev_device *parent) {
    if (!e || !parent) return -1;
    free(e->parent);
    e->parent = strdup(parent->f[0]);
    return 0;
}

static int matches(struct udev_enumerate *e, struct udev_device *d) {
    int ok = e->nsubsys == 0;
    for (int i = 0; i < e->nsubsys; i++) ok |= strcmp(d->f[1], e->subsys[i]) == 0;
    if (!ok) return 0;
    ok = e->nsysname == 0;
    for (int i = 0; i < e->nsysname; i++) ok |= fnmatch(e->sysname[i], d->sysname, 0) == 0;
    for (int i = 0; ok && i < e->nprop; i++) {
        const char *v = field(d, 'p', e->prop[i]);
        ok = v && fnmatch(e->propval[i], v, 0) == 0;
    }
    size_t n = e->parent ? strlen(e->parent) : 0;
    return ok && (!e->parent || (strncmp(d->f[0], e->parent, n) == 0 && (d->f[0][n] == 0 || d->f[0][n] == '/')));
}

int udev_enumerate_scan_devices(struct udev_enumerate *e) {
    if (!e) return -1;
    free_entries(e);
    char *list = read_list();
    struct udev_list_entry **tail = &e->list;
    size_t len;
    for (const char *l = list; *l; l += len + (l[len] == '\n')) {
        len = strcspn(l, "\n");
        struct udev_device *d = new_device(l, len);
        if (matches(e, d)) {
            *tail = calloc(1, sizeof **tail);
            (*tail)->name = strdup(d->f[0]);
            tail = &(*tail)->next;
        }
        udev_device_unref(d);
    }
    free(list);
    return 0;
}

struct udev_list_entry *udev_enumerate_get_list_entry(struct udev_enumerate *e) { return e ? e->list : NULL; }

/* monitor */
struct udev_monitor *udev_monitor_new_from_netlink(struct udev *u, const char *name) {
    struct udev_monitor *m = calloc(1, sizeof *m);
    if (pipe2(m->fds, O_CLOEXEC | O_NONBLOCK) < 0) { free(m); return NULL; }
    pthread_mutex_init(&m->lock, NULL);
    return m;
}

int udev_monitor_filter_add_match_subsystem_devtype(struct udev_monitor *m, const char *subsystem, const char *devtype) {
    if (!m || !subsystem) return -1;
    snprintf(m->subsys, sizeof m->subsys, "%s", subsystem);
    snprintf(m->devtype, sizeof m->devtype, "%s", devtype ? devtype : "");
    return 0;
}

/* queue the nodes of list `a` that list `b` lacks, with `action` */
static void queue_missing(struct udev_monitor *m, const char *a, const char *b, const char *action) {
    size_t len, n;
    for (const char *l = a; *l; l += len + (l[len] == '\n')) {
        len = strcspn(l, "\n");
        char *syspath = strndup(l, strcspn(l, "\t\n"));
        struct udev_device *d = find_line(b, syspath, &n) ? NULL : new_device(l, len);
        free(syspath);
        if (!d) continue;
        if ((*m->subsys && strcmp(d->f[1], m->subsys)) || (*m->devtype && strcmp(d->f[2], m->devtype))) {
            udev_device_unref(d);
            continue;
        }
        d->action = action;
        pthread_mutex_lock(&m->lock);
        struct udev_device **tail = &m->queue;
        while (*tail) tail = &(*tail)->next;
        *tail = d;
        pthread_mutex_unlock(&m->lock);
        if (write(m->fds[1], "", 1) < 0) perror("libudev stand-in: monitor pipe");
    }
}

static void *watch(void *arg) {
    struct udev_monitor *m = arg;
    while (!m->stop) {
        usleep(100000);
        char *now = read_list();
        queue_missing(m, m->seen, now, "remove");
        queue_missing(m, now, m->seen, "add");
        free(m->seen);
        m->seen = now;
    }
    return NULL;
}

int udev_monitor_enable_receiving(struct udev_monitor *m) {
    if (!m || m->seen) return m ? 0 : -1;
    m->seen = read_list();
    if (pthread_create(&m->thread, NULL, watch, m) == 0) return 0;
    free(m->seen);
    m->seen = NULL;
    return -1;
}

struct udev_monitor *udev_monitor_unref(struct udev_monitor *m) {
    if (!m) return NULL;
    if (m->seen) {
        m->stop = 1;
        pthread_join(m->thread, NULL);
        free(m->seen);
    }
    for (struct udev_device *d = m->queue, *next; d; d = next) {
        next = d->next;
        udev_device_unref(d);
    }
    close(m->fds[0]);
    close(m->fds[1]);
    free(m);
    return NULL;
}

int udev_monitor_get_fd(struct udev_monitor *m) { return m ? m->fds[0] : -1; }

struct udev_device *udev_monitor_receive_device(struct udev_monitor *m) {
    char c;
    if (!m || read(m->fds[0], &c, 1) != 1) return NULL;
    pthread_mutex_lock(&m->lock);
    struct udev_device *d = m->queue;
    if (d) m->queue = d->next, d->next = NULL;
    pthread_mutex_unlock(&m->lock);
    return d;
}
