/* Stand-in for the printer's native library, CeFdll, which can't be had here. It holds one
 * connection at a time and does the real I/O over a serial line, TCP or a device file. Every call
 * returns 0 or the errno of what failed, and writes 0 as the printer error: no printer status
 * stands behind it. */
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <termios.h>
#include <unistd.h>

static int fd = -1;

static int result(int err, int *prnErr)
{
    *prnErr = 0;
    return err;
}

static speed_t speed(unsigned baud)
{
    static const unsigned bauds[] = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    static const speed_t speeds[] = { B1200, B2400, B4800, B9600, B19200, B38400, B57600, B115200 };
    for (unsigned i = 0; i < sizeof bauds / sizeof bauds[0]; i++)
        if (bauds[i] == baud)
            return speeds[i];
    return B0;
}

/* Opens path for reading and writing with the line settings t, or raw where it is a terminal and
 * t is NULL. */
static int open_device(const char *path, const struct termios *t)
{
    struct termios raw;
    int f = open(path, O_RDWR | O_NOCTTY);
    if (f < 0)
        return errno;
    if (!t && isatty(f) && tcgetattr(f, &raw) == 0) {
        cfmakeraw(&raw);
        t = &raw;
    }
    if (t && tcsetattr(f, TCSANOW, t) < 0) {
        int err = errno;
        close(f);
        return err;
    }
    fd = f;
    return 0;
}

static int open_com(int com, unsigned baud, unsigned char parity, unsigned char dataBits,
                    unsigned char stopBits, unsigned char flow)
{
    static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
    speed_t s = speed(baud);
    struct termios t = { 0 };
    if (s == B0 || parity > 2 || dataBits < 5 || dataBits > 8 || (stopBits != 0 && stopBits != 2) || flow > 2)
        return EINVAL;
    cfmakeraw(&t);
    cfsetispeed(&t, s);
    cfsetospeed(&t, s);
    t.c_cflag = (t.c_cflag & ~CSIZE) | CLOCAL | CREAD | sizes[dataBits - 5];
    if (parity)
        t.c_cflag |= PARENB | (parity == 1 ? PARODD : 0);
    if (stopBits == 2)
        t.c_cflag |= CSTOPB;
    if (flow == 1)
        t.c_cflag |= CRTSCTS;
    if (flow == 2)
        t.c_iflag |= IXON | IXOFF;
    char path[32];
    snprintf(path, sizeof path, "COM%d", com);
    return open_device(path, &t);
}

static int open_eth(const char *ip, int port)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(port) };
    if (inet_pton(AF_INET, ip, &addr.sin_addr) != 1)
        return EINVAL;
    int s = socket(AF_INET, SOCK_STREAM, 0);
    if (s < 0)
        return errno;
    if (connect(s, (struct sockaddr *)&addr, sizeof addr) < 0) {
        int err = errno;
        close(s);
        return err;
    }
    fd = s;
    return 0;
}

int CEFClose(int *prnErr)
{
    if (fd < 0)
        return result(EBADF, prnErr);
    int err = close(fd) < 0 ? errno : 0;
    fd = -1;
    return result(err, prnErr);
}

int CEFOpen(int com, unsigned baud, unsigned char parity, unsigned char dataBits, unsigned char stopBits, unsigned char flow, int *prnErr)
{
    return result(fd >= 0 ? EBUSY : open_com(com, baud, parity, dataBits, stopBits, flow), prnErr);
}

int CEFUnsafeOpen(int com, unsigned baud, unsigned char parity, unsigned char dataBits, unsigned char stopBits, unsigned char flow, int *prnErr)
{
    CEFClose(prnErr);
    return result(open_com(com, baud, parity, dataBits, stopBits, flow), prnErr);
}

int CEFOpenEth(const char *ip, int port, int *prnErr)
{
    return result(fd >= 0 ? EBUSY : open_eth(ip, port), prnErr);
}

int CEFUnsafeOpenEth(const char *ip, int port, int *prnErr)
{
    CEFClose(prnErr);
    return result(open_eth(ip, port), prnErr);
}

int CEFOpenUSB(const char *printerName, int *prnErr)
{
    return result(fd >= 0 ? EBUSY : open_device(printerName, NULL), prnErr);
}

int CEFUnsafeOpenUSB(const char *printerName, int *prnErr)
{
    CEFClose(prnErr);
    return result(open_device(printerName, NULL), prnErr);
}

int CEFWrite(const char *text, int *prnErr)
{
    if (fd < 0)
        return result(EBADF, prnErr);
    for (size_t done = 0, len = strlen(text); done < len;) {
        ssize_t n = write(fd, text + done, len - done);
        if (n < 0)
            return result(errno, prnErr);
        done += n;
    }
    return result(0, prnErr);
}

/* buf is the 1024-character buffer that the wrapper passes: at most 1023 bytes and a NUL. */
int CEFRead(char *buf, int *bytesRead, int *prnErr)
{
    buf[0] = '\0';
    *bytesRead = 0;
    if (fd < 0)
        return result(EBADF, prnErr);
    struct pollfd p = { .fd = fd, .events = POLLIN };
    int ready = poll(&p, 1, 1000);
    if (ready <= 0)
        return result(ready < 0 ? errno : ETIMEDOUT, prnErr);
    ssize_t n = read(fd, buf, 1023);
    if (n < 0)
        return result(errno, prnErr);
    buf[n] = '\0';
    *bytesRead = (int)n;
    return result(0, prnErr);
}

/* buf is the 16-character buffer that the wrapper passes. */
int CEFGetVersion(char *buf, int *prnErr)
{
    strcpy(buf, "1.0-stub");
    return result(0, prnErr);
}
