/*
 * Stand-in for Windows' user32.dll device notifications. RegisterDeviceNotification accepts the
 * window and returns a handle; no device is ever plugged in here, so no WM_DEVICECHANGE follows.
 */
#include <stdio.h>

void *RegisterDeviceNotification(void *recipient, void *filter, unsigned int flags)
{
    static int handle;

    printf("user32: device notifications registered\n");
    fflush(stdout);
    return &handle;
}
