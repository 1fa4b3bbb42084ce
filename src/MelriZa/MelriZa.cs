/*
 * Wraps two native libraries and the firmware data packed in a resource file.
 * IxtelinProtocolInterface turns hex VID/PID strings into 16-bit IDs and calls the effect DLL,
 * retrying while the device reports busy. ServiceInterface forwards service-stop and Bluetooth
 * queries to the updater DLL. UpdateInfo loads device identifiers and the target firmware version
 * from the resource file named by Common.resfile when it is constructed. ParseFWFile rebuilds a
 * firmware image on disk from numbered resource chunks, and DeleteTemporaryFWFile removes that
 * file afterwards.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using Microsoft.Win32;
using System.Resources;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MelriZa
{
    /// <summary>
    /// Most public methods follow one pattern: parse hex IDs, make up to three native calls, sleep
    /// 100 ms after each STATUS_DEVICE_BUSY, and stop at the first success or other status. Any
    /// exception thrown inside the try, including DllNotFoundException or
    /// EntryPointNotFoundException from the import itself, is turned into false or an empty string.
    /// </summary>
    internal class IxtelinProtocolInterface
    {
        /// <summary>
        /// The caller supplies the IntPtr array and its length in leng; the native side fills the
        /// entries and may change leng through the ref.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void GetIxtelinDeviceInfo([In, Out] IntPtr[] sInfo, ref byte leng);
        /// <summary>
        /// fw_version is a caller-allocated buffer that the native code writes into;
        /// GetDevFwVersion passes 5 bytes.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceFWversion(UInt16 vid, UInt16 pid, byte[] fw_version, bool is_dongle);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceBatteryInfo(UInt16 vid, UInt16 pid, ref byte power);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceSerialNumber(UInt16 vid, UInt16 pid, byte[] serialnumber, bool is_dongle);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceSerialNumber(UInt16 vid, UInt16 pid, byte[] serialnumber, bool is_dongle);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceEdition(UInt16 vid, UInt16 pid, byte edition, byte layout, bool is_dongle);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceEdition(UInt16 vid, UInt16 pid, ref byte edition, ref byte layout, bool is_dongle);
        /// <summary>
        /// The profile byte is exposed here, but both brightness wrappers below always pass 0 for
        /// it.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceBrightness(UInt16 vid, UInt16 pid, byte profile, byte regionid, byte brightness);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetDeviceBrightness(UInt16 vid, UInt16 pid, byte profile, byte regionid, ref byte brightness);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDevMode(UInt16 vid, UInt16 pid, byte mode, byte modeparam);
        /// <summary>
        /// With no MarshalAs attribute, the bool parameter is marshalled as a 4-byte Win32 BOOL,
        /// the same as the other bool parameters in these imports.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetDeviceLEDOnOff(UInt16 vid, UInt16 pid, byte transid, byte regionid, bool bstatus);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SetChromaEffect(UInt16 vid, UInt16 pid, byte profile, byte regionid, byte effectid,
                                                    byte red, byte green, byte blue);
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetChromaEffect(UInt16 vid, UInt16 pid, byte profile, byte regionid, ref byte effectid,
                                                ref byte red, ref byte green, ref byte blue);

        /// <summary>
        /// The meaning of wparam and lparam is left to the native side; ResetDev passes them
        /// through unchanged.
        /// </summary>
        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ResetDevice(UInt16 vid, UInt16 pid, byte wparam, byte lparam);

        [DllImport("IxtelinEffectInterface.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void OnChangedReportID(byte reportid);

        /// <summary>
        /// Unlike the other wrappers, this call is outside any try, so a missing DLL or entry point
        /// throws to the caller.
        /// </summary>
        public void GetIxtelinDevice(IntPtr[] info, ref byte leng)
        {
            GetIxtelinDeviceInfo(info, ref leng);
        }

        /// <summary>
        /// Returns the version as four dotted decimal numbers, or "" on parse failure, exception,
        /// any non-busy error, or three busy replies in a row.
        /// </summary>
        public string GetDevFwVersion(string sVID, string sPID, bool isDongle)
        {
            string sFwVersion = string.Empty;
            try
            {
                // Hex strings are parsed without a prefix, e.g. "055C" gives 0x055C = 1372; a
                // non-hex string throws FormatException and lands in the catch, and a null string
                // gives 0.
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                // The cast keeps only the low 16 bits, so "10001" (65537) becomes 1 and "FFFFFFFF"
                // (-1) becomes 65535 instead of failing.
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;
                // Three tries with a 100 ms sleep after each busy reply, so a device that stays
                // busy costs about 300 ms before giving up.
                for (int i = 0; i < 3; i++)
                {
                    // A fresh buffer each try keeps a partial write from a busy attempt out of the
                    // result; only the first four of the five bytes are formatted.
                    byte[] temp = new byte[5];
                    int res = GetDeviceFWversion(vid, pid, temp, isDongle);
                    if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                    {
                        sFwVersion = string.Format("{0:D}.{1:D}.{2:D}.{3:D}", temp[0], temp[1], temp[2], temp[3]);
                        return sFwVersion;
                    }

                    // Any status other than success or busy ends the retries at once with "".
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else
                        return "";
                }
            }
            catch
            {
                return "";
            }
            // Reached only after three busy replies, when sFwVersion is still empty.
            return sFwVersion;
        }

        /// <summary>
        /// power is filled in by the native call; on a false return it holds whatever the last
        /// attempt left, or the caller's original value.
        /// </summary>
        public bool GetDeviceBatteryLevel(string sVID, string sPID, ref byte power)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = GetDeviceBatteryInfo(vid, pid, ref power);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            // Reached only when all three attempts reported busy.
            return false;
        }

        /// <summary>
        /// The caller's serialnum array goes to the native side as is; its length and content are
        /// not checked here.
        /// </summary>
        public bool SetDevSerialNumber(string sVID, string sPID,  byte[] serialnum, bool isdongle)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = SetDeviceSerialNumber(vid, pid, serialnum, isdongle);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the serial number as ASCII text, or "" on error, exception or three busy
        /// replies.
        /// </summary>
        public string GetDevSerialNumber(string sVID, string sPID, bool isdongle)
        {
            string sSerialNumber = "";
            // One 16-byte buffer is shared by all attempts, so bytes written during a busy attempt
            // can stay in it.
            byte[] serialnumber = new byte[16];
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {                    
                    int res = GetDeviceSerialNumber(vid, pid, serialnumber, isdongle);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                    {
                        // All 16 bytes are decoded, so unused trailing zero bytes appear as '\0'
                        // characters in the string rather than shortening it.
                        sSerialNumber = System.Text.Encoding.ASCII.GetString(serialnumber);
                        return sSerialNumber;
                    }
                    else
                        return "";
                }
            }
            catch
            {
                return "";
            }
            return sSerialNumber;
        }

        /// <summary>
        /// Edition and layout go to the device in one call; the bool result reports only success,
        /// with busy retried as above.
        /// </summary>
        public bool SetDevEdition(string sVID, string sPID, byte edition, byte layout, bool isDongle)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = SetDeviceEdition(vid, pid, edition, layout, isDongle);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Both ref outputs are written by the native call; after a false return they may hold
        /// partial or original values.
        /// </summary>
        public bool GetDevEdition(string sVID, string sPID, ref byte edition, ref byte layout, bool isDongle)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = GetDeviceEdition(vid, pid, ref edition, ref layout, isDongle);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Always writes to profile 0; only the region and brightness level come from the caller.
        /// </summary>
        public bool SetDevBrightness(string sVID, string sPID, byte regionid, byte brightness)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = SetDeviceBrightness(vid, pid, 0, regionid, brightness);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads profile 0 only, matching SetDevBrightness.
        /// </summary>
        public bool GetDevBrightness(string sVID, string sPID, byte regionid, ref byte brightness)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = GetDeviceBrightness(vid, pid, 0, regionid, ref brightness);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// modeparam is always passed as 0, so only the mode byte can be chosen through this
        /// wrapper.
        /// </summary>
        public bool SetDeviceMode(string sVID, string sPID, byte byMode)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;
                for (int i = 0; i < 3; i++)
                {
                    int res = SetDevMode(vid, pid, byMode, 0);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
     
        /// <summary>
        /// transid and regionid are passed through unchanged; status becomes the native BOOL on/off
        /// flag.
        /// </summary>
        public bool SetDevLEDOnOff(string sVID, string sPID, byte transid, byte regionid, bool status)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;
                for (int i = 0; i < 3; i++)
                {
                    int res = SetDeviceLEDOnOff(vid,pid, transid, regionid, status);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike the brightness wrappers, this one lets the caller choose the profile along with
        /// region, effect id and RGB color.
        /// </summary>
        public bool SetDevChromaEffect(string sVID, string sPID, byte profile, byte regionid, byte effectid, byte red, byte green, byte blue)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = SetChromaEffect(vid, pid, profile, regionid, effectid, red, green, blue);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// effectid and the three color components are out values filled by the native call on
        /// success.
        /// </summary>
        public bool GetDevChromaEffect(string sVID, string sPID, byte profile, byte regionid, ref byte effectid, ref byte red, ref byte green, ref byte blue)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;

                for (int i = 0; i < 3; i++)
                {
                    int res = GetChromaEffect(vid, pid, profile, regionid, ref effectid, ref red, ref green, ref blue);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// A reset reply of busy is retried like any other command, so the device may receive the
        /// reset request up to three times.
        /// </summary>
        public bool ResetDev(string sVID, string sPID, byte wparam, byte lparam)
        {
            try
            {
                Int32 ivid = System.Convert.ToInt32(sVID, 16);
                Int32 ipid = System.Convert.ToInt32(sPID, 16);
                UInt16 vid = (UInt16)ivid;
                UInt16 pid = (UInt16)ipid;
                for (int i = 0; i < 3; i++)
                {
                    int res = ResetDevice(vid, pid, wparam, lparam);
                    if (res == (int)ReturnResult.STATUS_DEVICE_BUSY)
                        Thread.Sleep(100);
                    else if (res == (int)ReturnResult.STATUS_DEVICE_SUCCESS)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Forwards the report id straight to the native side with no status check or exception
        /// handling.
        /// </summary>
        public void report_id_changed(byte report_id)
        {
            OnChangedReportID(report_id);    
        }
    }

    /// <summary>
    /// Thin pass-throughs to the updater DLL with no retries and no exception handling, so a
    /// missing DLL throws to the caller.
    /// </summary>
    public class ServiceInterface
    {
        /// <summary>
        /// Under CharSet.Auto the service name string is marshalled as UTF-16 on Windows.
        /// </summary>
        [DllImport("FWUpdaterDLL.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool DoStopSvc(string servicename);
        /// <summary>
        /// All three arguments are outputs; the caller's initial values are overwritten only if the
        /// native code writes them.
        /// </summary>
        [DllImport("FWUpdaterDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void HaveBT(ref bool havebt, ref bool bton, ref bool supportble);

        public bool StopSvc(string servicename)
        {
            return DoStopSvc(servicename);
        }

        public void haveBT(ref bool havebt, ref bool bton, ref bool supportble)
        {
            HaveBT(ref havebt, ref bton, ref supportble);
        }
    }

    /// <summary>
    /// Holds device IDs, names and the target firmware version read once from the resource file,
    /// plus the logic to extract the firmware image from it.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// These PID strings are compared to the HID PID with ordinal, case-sensitive string
        /// equality in product_name, so "055c" would not match.
        /// </summary>
        public string PID_JolinT2 = "055C";
        public string PID_JolinT3 = "055E";
        /// <summary>
        /// Resource keys read by the constructor; each must exist in the resource file or
        /// construction fails.
        /// </summary>
        public const string PRODUCTNAME = "Product Name";
        public const string BLENAME = "BLE Name";
        public const string BLEVID = "BLE VID";
        public const string BLEPID = "BLE PID";
        public const string HIDVID = "HID VID";
        public const string HIDPID = "HID PID";
        public const string FWVERSION = "FW version";
        public const string FWPATH = "FW Path";
        private string strProductName;
        private string sHIDVID;
        private string sHIDPID;
        private string sBLEVID;
        private string sBLEPID;
        private string sBLEName;
        private string sFWVersion;
        /// <summary>
        /// Keys of this shape fit ParseFWFile: with fw_sector set to "FWSector", chunks are read as
        /// "FWSector0", "FWSector1" and so on.
        /// </summary>
        public string FWSECTOR = "FWSector";
        public string FILESIZE = "FileSize";

        public string HID_VID
        {
            get { return sHIDVID; }
            set { sHIDVID = value; }
        }
        public string HID_PID 
        { 
            get { return sHIDPID; }
            set { sHIDPID = value; }
        }
        public string BLE_VID
        {
            get { return sBLEVID; }
            set { sBLEVID = value; }
        }
        public string BLE_PID
        {
            get { return sBLEPID; }
            set { sBLEPID = value; }
        }
        public string broadcast_name
        {
            get { return sBLEName; }
            set { sBLEName = value; }
        }

        /// <summary>
        /// The getter can return a fixed name that ignores what the setter stored; the stored name
        /// is used only outside the zh-CN branch.
        /// </summary>
        public string product_name
        {
            get 
            {
                // Both conditions must hold: Common.englishver is false and the current thread's
                // UI culture name is exactly "zh-CN"; other Chinese cultures such as "zh-TW" take
                // the else branch.
                if (!Common.englishver && Thread.CurrentThread.CurrentUICulture.Name=="zh-CN")
                {
                    // Chooses a fixed Chinese product name by the HID PID; a PID not listed gets
                    // the same name as PID_JolinT2.
                    if (sHIDPID == PID_JolinT2)
                        return "天狼星V2";
                    else if (sHIDPID == PID_JolinT3)
                        return "天狼星V2 X ";
                    else
                        return "天狼星V2";
                }
                else
                {
                    return strProductName;
                }
            }
            set { strProductName = value; }
        }
        public string device_target_fw_version
        {
            get { return sFWVersion; }
            set { sFWVersion = value; }
        }
        /// <summary>
        /// Reads every string in one pass and closes the set; a missing key makes GetObject return
        /// null, and ToString then throws NullReferenceException out of the constructor.
        /// </summary>
        public UpdateInfo()
        {
            ResourceSet rSet = new ResourceSet(Common.resfile);
            sBLEVID = rSet.GetObject(BLEVID).ToString();
            sBLEPID = rSet.GetObject(BLEPID).ToString();
            sHIDVID = rSet.GetObject(HIDVID).ToString();
            sHIDPID = rSet.GetObject(HIDPID).ToString();
            strProductName = rSet.GetObject(PRODUCTNAME).ToString();
            sBLEName = rSet.GetObject(BLENAME).ToString();
            sFWVersion = rSet.GetObject(FWVERSION).ToString();
            rSet.Close();
        }

        /// <summary>
        /// Writes the firmware image to fw_path and returns true, or false after logging the
        /// exception message to the console.
        /// </summary>
        public bool ParseFWFile(string fw_path, string file_size, string fw_sector)
        {
            FileStream FSObj = null;
            BinaryWriter BWObj = null;
            ResourceSet rSet = null;
            try
            {
                // FileMode.Create truncates an existing file at fw_path, so a failed run leaves a
                // partial file rather than the old one.
                FSObj = new FileStream(fw_path, FileMode.Create);
                BWObj = new BinaryWriter(FSObj);
                rSet = new ResourceSet(Common.resfile);
                // The total size resource may be a number or a numeric string; Convert.ToInt64
                // turns a missing (null) entry into 0.
                Int64 filesize = System.Convert.ToInt64(rSet.GetObject(file_size));
                Int32 index = 0;
                Int64 i = 0;
                // Chunks are appended until at least filesize bytes are written; the last chunk is
                // written whole, so the file can end up larger than filesize. A filesize of 0
                // writes an empty file and returns true.
                while (i < filesize)
                {
                    // A missing chunk key gives null, and reading its Length throws, which ends in
                    // the catch and a false return.
                    byte[] tempbyte = (byte[])rSet.GetObject(fw_sector + (index++));
                    i += tempbyte.Length;
                    BWObj.Write(tempbyte);
                }
                // Each object is closed only once on this path; the catch handles the case where
                // construction stopped partway, using ?. for those still null.
                FSObj.Close();
                BWObj.Close();
                rSet.Close();
                return true;
            }
            catch (Exception e1)
            {
                // Failure is reported only through the return value and this console line; the
                // exception is not rethrown.
                Console.WriteLine(e1.Message);
                BWObj?.Close();
                FSObj?.Close();
                rSet?.Close();
                return false;
            }
        }
        /// <summary>
        /// Deletes the file only if it exists, so calling it for a missing path does nothing.
        /// </summary>
        public void DeleteTemporaryFWFile(string fw_path)
        {
            FileInfo inf = new FileInfo(fw_path);
            if (inf.Exists)
                inf.Delete();
        }
    }
}
