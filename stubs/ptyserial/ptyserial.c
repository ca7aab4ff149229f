/* Stand-in for a serial port's modem lines on a pty. A pty (the serial device that socat makes)
 * has no DTR, RTS or other lines, so setting one fails with ENOTTY. This library is loaded in
 * place of libSystem.IO.Ports.Native (which it needs, so every other call goes there) and keeps
 * the lines a pty lacks: those set are read back, those of the far end read as off. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>

static int32_t lines[1024];

int32_t SystemIoPortsNative_TermiosSetSignal(intptr_t fd, int32_t signal, int32_t set)
{
    int32_t (*real)(intptr_t, int32_t, int32_t) = dlsym(RTLD_NEXT, "SystemIoPortsNative_TermiosSetSignal");
    int32_t r = real(fd, signal, set);
    if (r >= 0 || errno != ENOTTY) return r;
    lines[fd & 1023] = set ? lines[fd & 1023] | signal : lines[fd & 1023] & ~signal;
    return 0;
}

int32_t SystemIoPortsNative_TermiosGetSignal(intptr_t fd, int32_t signal)
{
    int32_t (*real)(intptr_t, int32_t) = dlsym(RTLD_NEXT, "SystemIoPortsNative_TermiosGetSignal");
    int32_t r = real(fd, signal);
    return r >= 0 || errno != ENOTTY ? r : (lines[fd & 1023] & signal) != 0;
}

int32_t SystemIoPortsNative_TermiosGetAllSignals(intptr_t fd)
{
    int32_t (*real)(intptr_t) = dlsym(RTLD_NEXT, "SystemIoPortsNative_TermiosGetAllSignals");
    int32_t r = real(fd);
    return r >= 0 || errno != ENOTTY ? r : lines[fd & 1023];
}
