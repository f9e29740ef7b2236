/*
 * Stand-in for a network receipt printer (a device listening on TCP port 9100).
 *
 * Usage: netprinter ADDRESS OUTFILE [STATUSBYTE]
 *   Listens on ADDRESS:9100 and appends every byte it receives to OUTFILE, except the
 *   status query DLE EOT n (0x10 0x04 n, n = 1..4), which it answers with STATUSBYTE and
 *   does not write. Serves several connections at once (the client keeps its print
 *   connection open while it asks for status on a second one). Runs until killed.
 *
 * STATUSBYTE (decimal or 0x..), read by the client as:
 *   0x02 offline, 0x04 cover open, 0x10 error, 0x20 cutter error, 0x40 paper near end,
 *   0x80 paper out; any of these makes it requeue the ticket instead of printing.
 *   0x00 also counts as offline in the client's mid-ticket check (getNetStatus), so the
 *   default is 0x01 ("ready": non-zero, no fault bit). 0x01 and 0x08 are not checked.
 *   To make the printer unreachable, do not start it.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAXCONN 32

static const char *outfile;
static unsigned char status = 0x01;

static void append(const unsigned char *b, size_t n)
{
    if (n == 0)
        return;
    int fd = open(outfile, O_WRONLY | O_CREAT | O_APPEND, 0644);   /* reopened: survives rm */
    if (fd < 0) {
        perror(outfile);
        return;
    }
    while (n > 0) {
        ssize_t w = write(fd, b, n);
        if (w <= 0)
            break;
        b += w;
        n -= (size_t)w;
    }
    close(fd);
}

/* Handles one chunk from a connection; *st is how much of DLE EOT is pending (0..2). */
static void handle(int fd, int *st, const unsigned char *in, size_t n)
{
    unsigned char out[4096 + 3];
    size_t k = 0;
    for (size_t i = 0; i < n; i++) {
        unsigned char c = in[i];
        if (*st == 0 && c == 0x10) { *st = 1; continue; }
        if (*st == 1 && c == 0x04) { *st = 2; continue; }
        if (*st == 2 && c >= 1 && c <= 4) {
            send(fd, &status, 1, MSG_NOSIGNAL);
            *st = 0;
            continue;
        }
        if (*st >= 1) out[k++] = 0x10;     /* not a status query after all */
        if (*st == 2) out[k++] = 0x04;
        if (*st >= 1 && c == 0x10) { *st = 1; continue; }
        *st = 0;
        out[k++] = c;
    }
    append(out, k);
}

int main(int argc, char **argv)
{
    if (argc < 3 || argc > 4) {
        fprintf(stderr, "usage: %s ADDRESS OUTFILE [STATUSBYTE]\n", argv[0]);
        return 2;
    }
    outfile = argv[2];
    if (argc == 4) {
        const char *s = argv[3];
        int hex = s[0] == '0' && (s[1] == 'x' || s[1] == 'X');
        char *end;
        unsigned long v = strtoul(s, &end, hex ? 16 : 10);
        if (!*s || *end || v > 255) {
            fprintf(stderr, "bad status byte: %s\n", s);
            return 2;
        }
        status = (unsigned char)v;
    }

    struct addrinfo hints = {0}, *ai;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    hints.ai_flags = AI_PASSIVE;
    int e = getaddrinfo(argv[1], "9100", &hints, &ai);
    if (e) {
        fprintf(stderr, "%s: %s\n", argv[1], gai_strerror(e));
        return 1;
    }
    int ls = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    setsockopt(ls, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (ls < 0 || bind(ls, ai->ai_addr, ai->ai_addrlen) < 0 || listen(ls, 16) < 0) {
        perror("listen");
        return 1;
    }
    freeaddrinfo(ai);
    close(open(outfile, O_WRONLY | O_CREAT | O_APPEND, 0644));
    printf("netprinter: listening on %s:9100, writing %s, status 0x%02x\n",
           argv[1], outfile, status);
    fflush(stdout);

    struct pollfd p[MAXCONN + 1];
    int st[MAXCONN + 1];
    int n = 1;
    p[0].fd = ls;
    p[0].events = POLLIN;
    for (;;) {
        if (poll(p, n, -1) < 0) {
            if (errno == EINTR)
                continue;
            perror("poll");
            return 1;
        }
        for (int i = n - 1; i >= 1; i--) {
            if (!p[i].revents)
                continue;
            unsigned char buf[4096];
            ssize_t r = recv(p[i].fd, buf, sizeof buf, 0);
            if (r > 0) {
                handle(p[i].fd, &st[i], buf, (size_t)r);
                continue;
            }
            if (r < 0 && errno == EINTR)
                continue;
            if (st[i] >= 1) append((const unsigned char *)"\x10\x04", (size_t)st[i]);
            close(p[i].fd);
            p[i] = p[n - 1];
            st[i] = st[n - 1];
            n--;
        }
        if (p[0].revents & POLLIN) {
            int c = accept(ls, NULL, NULL);
            if (c >= 0 && n > MAXCONN) {
                close(c);
            } else if (c >= 0) {
                p[n].fd = c;
                p[n].events = POLLIN;
                p[n].revents = 0;
                st[n++] = 0;
            }
        }
    }
}
