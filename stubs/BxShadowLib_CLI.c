/*
 * Stand-in for the native client library "BxShadowLib_CLI.dll", which can't be had here; built as
 * libBxShadowLib_CLI.so, the name Mono looks for. It holds only the entries that BxShadowLib calls:
 * new/delete, the client's constructor (cr), destroy (cs), ShowLogWindow (ct), Monitor (cu),
 * UnMonitor (cv), SetAutoConnect (cw), Connect (cx), Disconnect (cy), IsConnected (cz), and
 * SetCallbacks, through which it calls every monitored BxClientMonitor back from its own thread.
 *
 * It talks to the host stand-in (bxhost.c) over TCP, on the port that BX_HOST_PORT sets (default
 * 5460), in plain text lines: "channel <id> <sample rate> <name>" and "samples <id> <v> <v> ...".
 */
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef void (*connect_fn)(void *monitor, int user, const char *address, unsigned char success);
typedef void (*disconnect_fn)(void *monitor, int user);
typedef void (*channel_added_fn)(void *monitor, int user, int channel, const char *name, double rate);
typedef void (*channel_samples_fn)(void *monitor, int user, int channel, double *samples, int count);

static connect_fn on_connect;
static disconnect_fn on_disconnect;
static channel_added_fn on_channel_added;
static channel_samples_fn on_channel_samples;

#define MAX_MONITORS 16
#define MAX_SAMPLES 1024

typedef struct {
    pthread_mutex_t lock; /* recursive: held while the monitors are called, which may call back in */
    pthread_cond_t wake;
    pthread_t reader;
    struct { void *monitor; int user; } monitors[MAX_MONITORS];
    int count;
    int sock;       /* -1 while not connected */
    int wanted;     /* connected once and not disconnected by the user: lost links are retried */
    int auto_connect, log_shown, closing;
    char address[256];
    char line[65536];
    size_t used;
} state;

/* The 8-byte native client holds its state. */
typedef struct { state *s; } client;

static void log_line(state *s, const char *format, ...)
{
    va_list args;
    if (!s->log_shown)
        return;
    va_start(args, format);
    fprintf(stderr, "BxShadowLib_CLI: ");
    vfprintf(stderr, format, args);
    fputc('\n', stderr);
    va_end(args);
}

static int dial(const char *address)
{
    struct addrinfo hints = {0}, *found;
    const char *port = getenv("BX_HOST_PORT");
    int fd = -1;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(address, port && *port ? port : "5460", &hints, &found) != 0)
        return -1;
    fd = socket(found->ai_family, found->ai_socktype, 0);
    if (fd >= 0 && connect(fd, found->ai_addr, found->ai_addrlen) != 0) {
        close(fd);
        fd = -1;
    }
    freeaddrinfo(found);
    return fd;
}

/* Called with the lock held. */
static void connected(state *s, int fd)
{
    int i;
    if (fd >= 0) {
        s->sock = fd;
        s->wanted = 1;
        s->used = 0;
        pthread_cond_broadcast(&s->wake);
    }
    log_line(s, fd >= 0 ? "connected to %s" : "unable to connect to %s", s->address);
    for (i = 0; i < s->count; i++)
        on_connect(s->monitors[i].monitor, s->monitors[i].user, s->address, fd >= 0);
}

/* Called with the lock held; the reader closes the socket once its read returns. */
static void disconnected(state *s)
{
    int i;
    shutdown(s->sock, SHUT_RDWR);
    s->sock = -1;
    log_line(s, "disconnected from %s", s->address);
    for (i = 0; i < s->count; i++)
        on_disconnect(s->monitors[i].monitor, s->monitors[i].user);
}

static void dispatch(state *s, char *text)
{
    int channel, i, n = 0, at;
    double rate, samples[MAX_SAMPLES];
    char *end;
    if (sscanf(text, "channel %d %lf %n", &channel, &rate, &at) == 2) {
        log_line(s, "channel %d added: %s, %g Hz", channel, text + at, rate);
        for (i = 0; i < s->count; i++)
            on_channel_added(s->monitors[i].monitor, s->monitors[i].user, channel, text + at, rate);
    } else if (sscanf(text, "samples %d %n", &channel, &at) == 1) {
        for (text += at; n < MAX_SAMPLES; text = end, n++) {
            samples[n] = strtod(text, &end);
            if (end == text)
                break;
        }
        for (i = 0; i < s->count; i++)
            on_channel_samples(s->monitors[i].monitor, s->monitors[i].user, channel, samples, n);
    }
}

/* The client's own thread: reads the host's lines while connected, and retries a lost link while
 * auto-connect is on. */
static void *reader(void *arg)
{
    state *s = arg;
    pthread_mutex_lock(&s->lock);
    while (!s->closing) {
        int fd = s->sock;
        if (fd < 0) {
            struct timespec until;
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_nsec += 500000000;
            if (until.tv_nsec >= 1000000000) {
                until.tv_sec++;
                until.tv_nsec -= 1000000000;
            }
            if (s->wanted && s->auto_connect) {
                char address[sizeof s->address];
                memcpy(address, s->address, sizeof address);
                pthread_mutex_unlock(&s->lock);
                fd = dial(address);
                pthread_mutex_lock(&s->lock);
                if (fd >= 0 && (s->closing || !s->wanted || s->sock >= 0))
                    close(fd);
                else if (fd >= 0) {
                    connected(s, fd);
                    continue;
                }
            }
            pthread_cond_timedwait(&s->wake, &s->lock, &until);
            continue;
        }
        pthread_mutex_unlock(&s->lock);
        ssize_t got = recv(fd, s->line + s->used, sizeof s->line - 1 - s->used, 0);
        pthread_mutex_lock(&s->lock);
        if (got <= 0 || s->sock != fd) {
            if (s->sock == fd)
                disconnected(s);
            close(fd);
            continue;
        }
        s->used += got;
        s->line[s->used] = 0;
        char *start = s->line, *newline;
        while ((newline = strchr(start, '\n')) != NULL) {
            *newline = 0;
            dispatch(s, start);
            start = newline + 1;
        }
        s->used -= start - s->line;
        memmove(s->line, start, s->used);
        if (s->used == sizeof s->line - 1)
            s->used = 0;
    }
    pthread_mutex_unlock(&s->lock);
    return NULL;
}

void *new(unsigned size) { return calloc(1, size); }

void delete(void *pointer, unsigned size) { free(pointer); }

void SetCallbacks(connect_fn connect, disconnect_fn disconnect, channel_added_fn added, channel_samples_fn samples)
{
    on_connect = connect;
    on_disconnect = disconnect;
    on_channel_added = added;
    on_channel_samples = samples;
}

client *cr(client *c)
{
    pthread_mutexattr_t recursive;
    state *s = c->s = calloc(1, sizeof(state));
    pthread_mutexattr_init(&recursive);
    pthread_mutexattr_settype(&recursive, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&s->lock, &recursive);
    pthread_cond_init(&s->wake, NULL);
    s->sock = -1;
    pthread_create(&s->reader, NULL, reader, s);
    return c;
}

void cy(client *c);

void cs(client *c)
{
    state *s = c->s;
    cy(c);
    pthread_mutex_lock(&s->lock);
    s->closing = 1;
    pthread_cond_broadcast(&s->wake);
    pthread_mutex_unlock(&s->lock);
    pthread_join(s->reader, NULL);
    pthread_mutex_destroy(&s->lock);
    pthread_cond_destroy(&s->wake);
    free(s);
}

void ct(client *c, unsigned char show) { c->s->log_shown = show; }

void cu(client *c, void *monitor, int user)
{
    state *s = c->s;
    pthread_mutex_lock(&s->lock);
    if (s->count < MAX_MONITORS) {
        s->monitors[s->count].monitor = monitor;
        s->monitors[s->count++].user = user;
    }
    pthread_mutex_unlock(&s->lock);
}

void cv(client *c, void *monitor)
{
    state *s = c->s;
    int i, j = 0;
    pthread_mutex_lock(&s->lock);
    for (i = 0; i < s->count; i++)
        if (s->monitors[i].monitor != monitor)
            s->monitors[j++] = s->monitors[i];
    s->count = j;
    pthread_mutex_unlock(&s->lock);
}

void cw(client *c, unsigned char auto_connect)
{
    pthread_mutex_lock(&c->s->lock);
    c->s->auto_connect = auto_connect;
    pthread_mutex_unlock(&c->s->lock);
}

void cx(client *c, const char *address)
{
    state *s = c->s;
    int fd;
    pthread_mutex_lock(&s->lock);
    if (s->sock >= 0) {
        pthread_mutex_unlock(&s->lock);
        return;
    }
    snprintf(s->address, sizeof s->address, "%s", address);
    pthread_mutex_unlock(&s->lock);
    fd = dial(address);
    pthread_mutex_lock(&s->lock);
    if (s->sock >= 0 && fd >= 0)
        close(fd);
    else
        connected(s, fd);
    pthread_mutex_unlock(&s->lock);
}

void cy(client *c)
{
    state *s = c->s;
    pthread_mutex_lock(&s->lock);
    s->wanted = 0;
    if (s->sock >= 0)
        disconnected(s);
    pthread_mutex_unlock(&s->lock);
}

unsigned char cz(client *c)
{
    int fd;
    pthread_mutex_lock(&c->s->lock);
    fd = c->s->sock;
    pthread_mutex_unlock(&c->s->lock);
    return fd >= 0;
}
