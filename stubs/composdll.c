/*
 * Stand-in for the vendor's native receipt-printer library COMPOSDLL.dll.
 * Built as libCOMPOSDLL.so, which Mono loads for [DllImport("COMPOSDLL.dll")] through
 * LD_LIBRARY_PATH. It exports only the calls the client makes and does the real work:
 *
 *   POS_Open(name, baud, databits, stopbits, parity, nParam)
 *     nParam 21 (network): TCP connect to name:9100 (3 s timeout).
 *     anything else (COMn with a handshake code 0..3, 18 LPT, 19 USB, 20 printer name):
 *       append to the file $POS_PORT_DIR/name (default: the working directory).
 *     Returns the port's fd, or -1 on failure. One port is open at a time; a new
 *     POS_Open closes the previous one.
 *   Text, feeds, spacing, cuts and the drawer kick are written to the open port as ESC/POS;
 *   text goes from UTF-8 (Mono's LPStr) to GB18030 with iconv.
 *   POS_NETQueryStatus(ip, &status): separate connection to ip:9100, sends DLE EOT 1 and
 *     waits up to 2 s for one byte: 1001 and the byte, or 1002 and 0.
 *
 * Result codes: 1001 POS_SUCCESS, 1002 POS_FAIL, 1102 POS_ERROR_INVALID_PARAMETER.
 * Build: gcc -shared -fPIC -O2 -o libCOMPOSDLL.so composdll.c   (see build.sh)
 */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <netdb.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define POS_SUCCESS 1001
#define POS_FAIL 1002
#define POS_ERROR_INVALID_PARAMETER 1102
#define POS_OPEN_NETPORT 21
#define NET_PORT "9100"

static int g_fd = -1;      /* the open port */
static int g_is_sock;

/* TCP connect to host:9100, giving up after timeout_ms. Returns fd or -1. */
static int net_connect(const char *host, int timeout_ms)
{
    struct addrinfo hints = {0}, *ai;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (!host || !*host || getaddrinfo(host, NET_PORT, &hints, &ai) != 0)
        return -1;
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd >= 0) {
        int fl = fcntl(fd, F_GETFL);
        fcntl(fd, F_SETFL, fl | O_NONBLOCK);
        int rc = connect(fd, ai->ai_addr, ai->ai_addrlen);
        if (rc < 0 && errno == EINPROGRESS) {
            struct pollfd p = { fd, POLLOUT, 0 };
            int err = 0;
            socklen_t len = sizeof err;
            if (poll(&p, 1, timeout_ms) == 1 &&
                getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && err == 0)
                rc = 0;
        }
        if (rc == 0) {
            fcntl(fd, F_SETFL, fl);
        } else {
            close(fd);
            fd = -1;
        }
    }
    freeaddrinfo(ai);
    return fd;
}

/* Write all of buf to the open port. Returns POS_SUCCESS or POS_FAIL. */
static intptr_t port_write(const void *buf, size_t n)
{
    const char *p = buf;
    if (g_fd < 0)
        return POS_FAIL;
    while (n > 0) {
        ssize_t w = g_is_sock ? send(g_fd, p, n, MSG_NOSIGNAL) : write(g_fd, p, n);
        if (w < 0 && errno == EINTR)
            continue;
        if (w <= 0)
            return POS_FAIL;
        p += w;
        n -= (size_t)w;
    }
    return POS_SUCCESS;
}

static unsigned char clamp8(unsigned int v) { return v > 255 ? 255 : (unsigned char)v; }

EXPORT int POS_Close(void);

EXPORT intptr_t POS_Open(const char *name, unsigned int baud, unsigned int databits,
                         unsigned int stopbits, unsigned int parity, unsigned int nParam)
{
    (void)baud; (void)databits; (void)stopbits; (void)parity;
    POS_Close();
    if (!name || !*name)
        return -1;
    if (nParam == POS_OPEN_NETPORT) {
        g_fd = net_connect(name, 3000);
        g_is_sock = 1;
    } else {
        const char *dir = getenv("POS_PORT_DIR");
        char path[4096];
        if (!dir || !*dir)
            dir = ".";
        if (snprintf(path, sizeof path, "%s/%s", dir, name) >= (int)sizeof path)
            return -1;
        g_fd = open(path, O_WRONLY | O_CREAT | O_APPEND | O_CLOEXEC, 0644);
        g_is_sock = 0;
    }
    return g_fd < 0 ? -1 : g_fd;
}

EXPORT int POS_Close(void)
{
    if (g_fd >= 0)
        close(g_fd);
    g_fd = -1;
    return POS_SUCCESS;
}

EXPORT int POS_StartDoc(void) { return g_fd >= 0; }

EXPORT int POS_EndDoc(void)
{
    if (g_fd >= 0 && !g_is_sock)
        fsync(g_fd);
    return g_fd >= 0;
}

EXPORT intptr_t POS_SetLineSpacing(unsigned int n)
{
    unsigned char b[3] = { 0x1B, '3', clamp8(n) };             /* ESC 3 n */
    return port_write(b, 3);
}

EXPORT intptr_t POS_SetRightSpacing(unsigned int n)
{
    unsigned char b[3] = { 0x1B, ' ', clamp8(n) };             /* ESC SP n */
    return port_write(b, 3);
}

EXPORT intptr_t POS_FeedLine(void) { return port_write("\n", 1); }

EXPORT intptr_t POS_CutPaper(unsigned int mode, unsigned int distance)
{
    if (mode > 1)
        return POS_ERROR_INVALID_PARAMETER;
    /* GS V m n: feed n then cut; m 65 full, 66 partial */
    unsigned char b[4] = { 0x1D, 'V', (unsigned char)(65 + mode), clamp8(distance) };
    return port_write(b, 4);
}

EXPORT intptr_t POS_KickOutDrawer(unsigned int id, unsigned int on, unsigned int off)
{
    unsigned char b[5] = { 0x1B, 'p', (unsigned char)(id ? 1 : 0), clamp8(on), clamp8(off) };
    return port_write(b, 5);
}

EXPORT intptr_t POS_S_TextOut(const char *s, unsigned int orgx, unsigned int wtimes,
                              unsigned int htimes, unsigned int fonttype, unsigned int style)
{
    (void)fonttype;
    if (g_fd < 0)
        return POS_FAIL;
    if (!s)
        s = "";
    unsigned int w = wtimes < 1 ? 1 : wtimes > 8 ? 8 : wtimes;
    unsigned int h = htimes < 1 ? 1 : htimes > 8 ? 8 : htimes;
    size_t len = strlen(s), cap = 16 + 4 * len + 4, n = 0;
    unsigned char *buf = malloc(cap);
    if (!buf)
        return POS_FAIL;
    unsigned char *b = buf;
    b[n++] = 0x1B; b[n++] = '$'; b[n++] = orgx & 0xFF; b[n++] = (orgx >> 8) & 0xFF;
    b[n++] = 0x1D; b[n++] = '!'; b[n++] = (unsigned char)(((w - 1) << 4) | (h - 1));
    b[n++] = 0x1B; b[n++] = 'E'; b[n++] = (style & 8) ? 1 : 0;
    b[n++] = 0x1B; b[n++] = '-'; b[n++] = (style & 256) ? 2 : (style & 128) ? 1 : 0;

    iconv_t cd = iconv_open("GB18030", "UTF-8");
    if (cd == (iconv_t)-1) {
        free(buf);
        return POS_FAIL;
    }
    char *in = (char *)s, *out = (char *)b + n;
    size_t inleft = len, outleft = cap - n;
    while (inleft > 0 && iconv(cd, &in, &inleft, &out, &outleft) == (size_t)-1) {
        if (errno == E2BIG || outleft == 0)
            break;
        *out++ = '?';      /* invalid UTF-8 byte: mark it and go on */
        outleft--;
        in++;
        inleft--;
    }
    iconv_close(cd);
    intptr_t rc = port_write(buf, (size_t)((unsigned char *)out - buf));
    free(buf);
    return rc;
}

EXPORT int POS_NETQueryStatus(const char *ip, unsigned char *status)
{
    unsigned char q[3] = { 0x10, 0x04, 0x01 }, c = 0;      /* DLE EOT 1 */
    int rc = POS_FAIL;
    int fd = net_connect(ip, 3000);
    if (fd >= 0) {
        struct pollfd p = { fd, POLLIN, 0 };
        if (send(fd, q, 3, MSG_NOSIGNAL) == 3 && poll(&p, 1, 2000) == 1 &&
            recv(fd, &c, 1, 0) == 1)
            rc = POS_SUCCESS;
        else
            c = 0;
        close(fd);
    }
    if (status)
        *status = c;
    return rc;
}
