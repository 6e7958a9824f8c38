/* Stand-in shim for the serial port's modem lines, for the tests with the device stand-in (controller.py).
 * A pty has no modem lines: its ioctls TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail with "Inappropriate ioctl for
 * device", and Mono's SerialPort then refuses the port. Preloaded (LD_PRELOAD), this library answers those four
 * on a terminal that refuses them as a port with no modem lines (TIOCMGET gives 0, the others succeed);
 * every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o stubs/controller/bin/libptyshim.so stubs/controller/ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r, e, saved = errno;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == 0 || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
		return r;
	e = errno;
	if ((e != ENOTTY && e != EINVAL) || !isatty(fd)) {
		errno = e;
		return r;
	}
	if (request == TIOCMGET)
		*(int *)arg = 0;
	errno = saved;
	return 0;
}
