/*
 * Holds device details as shared static properties. Strings start null and numbers zero until a
 * caller assigns them, so readers must allow for unset values.
 */
namespace BLE_Common
{
    public static class RemoteStatus
    {
        public static string versionName { get; set; } = null;
        public static string boardName { get; set; } = null;
        public static string hardwareRev { get; set; } = null;
        public static int batteryThreshold { get; set; } = 0;
        public static int versionCode { get; set; } = 0;
        public static int featureSupport { get; set; } = 0;
    }
}
