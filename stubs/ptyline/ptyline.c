/* A stand-in for the modem control lines of a serial port, for a device that has none (a
 * pseudo-terminal that socat links to the GSM modem stand-in). Loaded with LD_PRELOAD, it answers
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on such a device as if it had the lines, and passes
 * every other call on.
 *   gcc -shared -fPIC -o ptyline.so ptyline.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!next_ioctl)
		next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = next_ioctl(fd, request, arg);
	if (result == -1 && (errno == ENOTTY || errno == EINVAL)
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		int *bits = arg;
		if (request == TIOCMGET)
			*bits = lines;
		else if (request == TIOCMSET)
			lines = *bits;
		else if (request == TIOCMBIS)
			lines |= *bits;
		else
			lines &= ~*bits;
		return 0;
	}
	return result;
}
