/* Stand-in for the modem lines of a serial port, for running on a pseudo-terminal.
 * Loaded with LD_PRELOAD: Mono's SerialPort sets DTR and RTS when it opens a port, which a
 * pseudo-terminal refuses with ENOTTY. The modem-line requests succeed here (TIOCMGET reads 0);
 * every other ioctl goes to the real one unchanged.
 * Build: gcc -shared -fPIC -o modem_lines.so modem_lines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}
