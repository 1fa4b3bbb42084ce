/*
 * State and look shared by the pages: the page to open next, the firmware's update information,
 * the firmware resource file, the colours and the layout spacing.
 */
using System;
using System.Drawing;
using System.IO;

namespace MelriZa
{
    /// <summary>
    /// The pages in the order of appContextDevice's list; Close and above end the program.
    /// </summary>
    public enum PageIndex
    {
        FormGuide,
        FormUpdater,
        FormCongratulation,
        FormRetry,
        Close
    }

    /// <summary>
    /// What the native HID calls return.
    /// </summary>
    public enum ReturnResult
    {
        STATUS_DEVICE_SUCCESS,
        STATUS_DEVICE_BUSY
    }

    public static class Common
    {
        public static PageIndex NextPage = PageIndex.FormGuide;
        public static UpdateInfo updateInfo;
        public static string resfile = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "firmware.resources");

        public static bool englishver = false;
        public static bool fordummy = false;

        public static Color greendarktheme = Color.FromArgb(68, 214, 44);
        public static Color lightgray = Color.FromArgb(176, 176, 176);
        public static Color btnfontcolor = Color.White;

        public static int logowidth = 120;
        public static int hspacebtnbottom = 46;
        public static int wspacebutton = 23;

        /// <summary>
        /// A USB device's vendor and product IDs, as hex text.
        /// </summary>
        public class VidPid
        {
            public readonly string vid;
            public readonly string pid;

            public VidPid(string vid, string pid)
            {
                this.vid = vid;
                this.pid = pid;
            }
        }
    }
}
