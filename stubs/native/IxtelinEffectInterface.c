/*
 * Stand-in for the vendor's IxtelinEffectInterface.dll, which talks to the speaker over USB HID.
 * GetDeviceFWversion reports the version in the setting STUB_HID_FW_VERSION ("a.b.c.d", default
 * 1.0.2.0, older than the firmware resource file's) and returns 0, STATUS_DEVICE_SUCCESS.
 * OnChangedReportID logs the report ID.
 */
#include <stdio.h>
#include <stdlib.h>

int GetDeviceFWversion(unsigned short vid, unsigned short pid, unsigned char *fw_version, int is_dongle)
{
    const char *setting = getenv("STUB_HID_FW_VERSION");
    unsigned int v[4] = { 1, 0, 2, 0 };

    if (setting != NULL && sscanf(setting, "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]) != 4)
        return 2;
    for (int i = 0; i < 4; i++)
        fw_version[i] = (unsigned char)v[i];
    return 0;
}

void OnChangedReportID(unsigned char reportid)
{
    printf("IxtelinEffectInterface: report ID %u\n", reportid);
    fflush(stdout);
}
