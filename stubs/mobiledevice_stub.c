/*
 * STAND-IN for Apple's device library (iTunesMobileDevice.dll). It is not Apple's library and
 * talks to no device. It lets device discovery (DeviceConnectionController, DeviceSession's
 * CreateFromHandle) run on Linux/Mono, loaded through
 * <dllmap dll="iTunesMobileDevice.dll" target="...libmobiledevice_stub.so"/>.
 *
 * The attached devices are the subfolders of the folder named by the environment variable
 * STUB_DEVICES_DIR, one per device, named by its UDID: mkdir attaches a device, rmdir removes it.
 * A subscription polls that folder on its own thread and reports each device through the callback
 * when it appears (type 1, connected) and when it goes (type 2, disconnected). No device is
 * reported that the folder doesn't hold; with the variable unset, nothing is reported.
 *
 * Only the functions the runnable discovery paths call are exported.
 */
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

#define NOTIFICATION_CONNECTED 1
#define NOTIFICATION_DISCONNECTED 2
#define INTERFACE_USB 1
#define POLL_MS 100

/* A device object: refcounted, freed by the release that drops the last reference. */
struct am_device {
    int refcount;
    char *udid;
};

/* What the callback receives: Pack=1 {IntPtr DeviceHandle; uint Type}. */
struct __attribute__((packed)) notification_info {
    struct am_device *device;
    uint32_t type;
};

typedef void (*notification_callback)(struct notification_info *info, uint32_t context);

/*
 * One subscription. Its polling thread owns it and frees it once unsubscribed; the devices it
 * has reported are held by one reference each until they go or the subscription ends.
 */
struct am_device_notification {
    notification_callback callback;
    uint32_t context;
    char *folder;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    int stopped;
    struct am_device **devices;
    size_t count;
};

EXPORT void AMDeviceRetain(struct am_device *device)
{
    __atomic_add_fetch(&device->refcount, 1, __ATOMIC_SEQ_CST);
}

EXPORT void AMDeviceRelease(struct am_device *device)
{
    if (__atomic_sub_fetch(&device->refcount, 1, __ATOMIC_SEQ_CST) == 0) {
        free(device->udid);
        free(device);
    }
}

/* Every stand-in device is attached as if by USB. */
EXPORT int AMDeviceGetInterfaceType(struct am_device *device)
{
    (void)device;
    return INTERFACE_USB;
}

/* The names of the subfolders of folder, as a NULL-terminated array; empty if it can't be read. */
static char **list_devices(const char *folder, size_t *n)
{
    char **names = NULL;
    *n = 0;
    DIR *dir = folder ? opendir(folder) : NULL;
    if (dir) {
        struct dirent *entry;
        while ((entry = readdir(dir)) != NULL) {
            if (entry->d_name[0] == '.')
                continue;
            struct stat st;
            if (fstatat(dirfd(dir), entry->d_name, &st, 0) != 0 || !S_ISDIR(st.st_mode))
                continue;
            names = realloc(names, (*n + 1) * sizeof *names);
            names[(*n)++] = strdup(entry->d_name);
        }
        closedir(dir);
    }
    return names;
}

/*
 * Reports one device unless the subscription has been stopped; the lock is held on entry and on
 * return, but not during the callback, which may block on the caller's own locks.
 */
static void report(struct am_device_notification *n, struct am_device *device, uint32_t type)
{
    if (n->stopped)
        return;
    struct notification_info info = { device, type };
    pthread_mutex_unlock(&n->lock);
    n->callback(&info, n->context);
    pthread_mutex_lock(&n->lock);
}

/* Compares the folder with the devices reported so far and reports the difference. */
static void scan(struct am_device_notification *n)
{
    size_t count;
    char **names = list_devices(n->folder, &count);

    for (size_t i = 0; i < n->count && !n->stopped; ) {
        struct am_device *device = n->devices[i];
        size_t j = 0;
        while (j < count && strcmp(names[j], device->udid) != 0)
            j++;
        if (j < count) {
            i++;
            continue;
        }
        n->devices[i] = n->devices[--n->count];
        report(n, device, NOTIFICATION_DISCONNECTED);
        AMDeviceRelease(device);
    }

    for (size_t j = 0; j < count && !n->stopped; j++) {
        size_t i = 0;
        while (i < n->count && strcmp(names[j], n->devices[i]->udid) != 0)
            i++;
        if (i < n->count)
            continue;
        struct am_device *device = malloc(sizeof *device);
        device->refcount = 1;
        device->udid = strdup(names[j]);
        n->devices = realloc(n->devices, (n->count + 1) * sizeof *n->devices);
        n->devices[n->count++] = device;
        report(n, device, NOTIFICATION_CONNECTED);
    }

    for (size_t j = 0; j < count; j++)
        free(names[j]);
    free(names);
}

static void *watch(void *arg)
{
    struct am_device_notification *n = arg;
    pthread_mutex_lock(&n->lock);
    while (!n->stopped) {
        scan(n);
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += POLL_MS * 1000000L;
        if (until.tv_nsec >= 1000000000L) {
            until.tv_sec++;
            until.tv_nsec -= 1000000000L;
        }
        while (!n->stopped && pthread_cond_timedwait(&n->wake, &n->lock, &until) != ETIMEDOUT)
            ;
    }
    pthread_mutex_unlock(&n->lock);

    for (size_t i = 0; i < n->count; i++)
        AMDeviceRelease(n->devices[i]);
    free(n->devices);
    free(n->folder);
    pthread_cond_destroy(&n->wake);
    pthread_mutex_destroy(&n->lock);
    free(n);
    return NULL;
}

/*
 * Starts watching STUB_DEVICES_DIR. The devices already there are reported first, as connected.
 * context is passed back to every callback (the two unused arguments are ignored).
 */
EXPORT int AMDeviceNotificationSubscribe(notification_callback callback, uint32_t unused0,
                                         uint32_t unused1, uint32_t context,
                                         struct am_device_notification **notification)
{
    (void)unused0;
    (void)unused1;
    if (!callback || !notification)
        return EINVAL;
    struct am_device_notification *n = calloc(1, sizeof *n);
    const char *folder = getenv("STUB_DEVICES_DIR");
    n->callback = callback;
    n->context = context;
    n->folder = folder ? strdup(folder) : NULL;
    pthread_mutex_init(&n->lock, NULL);
    pthread_cond_init(&n->wake, NULL);

    pthread_t thread;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    int error = pthread_create(&thread, &attr, watch, n);
    pthread_attr_destroy(&attr);
    if (error) {
        pthread_cond_destroy(&n->wake);
        pthread_mutex_destroy(&n->lock);
        free(n->folder);
        free(n);
        return error;
    }
    *notification = n;
    return 0;
}

/*
 * Stops the watch: no report is started after this returns. It doesn't wait for the thread, since
 * a report already under way may be blocked on a lock the caller holds (and may still arrive);
 * the thread frees the subscription.
 */
EXPORT int AMDeviceNotificationUnsubscribe(struct am_device_notification *notification)
{
    if (!notification)
        return EINVAL;
    pthread_mutex_lock(&notification->lock);
    notification->stopped = 1;
    pthread_cond_signal(&notification->wake);
    pthread_mutex_unlock(&notification->lock);
    return 0;
}
