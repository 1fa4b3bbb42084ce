/*
 * Stand-in for the vendor's FWUpdaterDLL.dll (Windows services and the PC's Bluetooth radio).
 * DoStopSvc logs the service it is asked to stop and succeeds. HaveBT reports the radio from the
 * setting STUB_BLUETOOTH: "none" (no Bluetooth LE), "off" (present but turned off) or "on"
 * (the default). Its third value is true when Bluetooth LE is not supported, as Form_Guide reads it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int DoStopSvc(const char *servicename)
{
    printf("FWUpdaterDLL: stopped service %s\n", servicename);
    fflush(stdout);
    return 1;
}

void HaveBT(int *havebt, int *bton, int *not_supportble)
{
    const char *setting = getenv("STUB_BLUETOOTH");
    int none = setting != NULL && strcmp(setting, "none") == 0;

    *havebt = !none;
    *not_supportble = none;
    *bton = !none && (setting == NULL || strcmp(setting, "off") != 0);
}
