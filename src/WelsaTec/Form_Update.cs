/*
 * Drives a speaker firmware update as one wizard page. It waits for the speaker to appear as a USB
 * HID device, reads its firmware version over HID, then scans for and connects to the speaker over
 * BLE and shows whether the version in speakerfw.bin is newer. A second press of Next builds an
 * OTA request from the file header and sends it on the BLE link. From then on the speaker drives
 * the transfer with notified commands that Sender_CharacteristicValueChanged dispatches to
 * parsers, which answer with parameters, image packages and validation replies. The fields
 * mbUpgrade, state and mStartTime are shared between these BLE callbacks and the transfer-timeout
 * worker, which polls them every 50 ms and fails the update on stalls; pass, fail and cancel each
 * end by setting Common.NextPage and closing the form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using bleInterface;
using BLE_Common;
using MelriZa;
using WelsaTec.Localization;

namespace WelsaTec
{
    public partial class Form_Update : Form
    {
        /// <summary>
        /// Cursor position inside the form at mouse-down, used by MouseMove to drag the borderless
        /// window.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// HID arrival and removal watcher; it receives window messages through WndProc and is
        /// started against this form's handle in add_device_listener.
        /// </summary>
        private DeviceListener devlistener = new DeviceListener();
        /// <summary>
        /// Win32 call used by FlushMemory to trim the process working set.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr lpProcess, int minSize, int maxSize);

        /// <summary>
        /// VID/PID the listener watches and that Devlistener_RaiseDeviceEvent compares each event
        /// against; set in add_device_listener.
        /// </summary>
        Common.VidPid deviceVidPid;
        IxtelinProtocolInterface ixtelin = new IxtelinProtocolInterface();
        private BleViewModel bleViewModel;
        BindingList<StringValue> discoveredDevices = new BindingList<StringValue>();

        /// <summary>
        /// Set once the BLE link is up; after that Args_ConnectionStateChanged ignores every
        /// further connection event.
        /// </summary>
        private bool ble_is_connected = false;
        private string ble_id = string.Empty;

        private readonly BleManager bleManager = BleManager.Instance;
        private readonly BleTemplate bleTemp = new BleTemplate();

        /// <summary>
        /// Becomes true once the HID firmware version is read; from then on
        /// Devlistener_RaiseDeviceEvent drops all HID events.
        /// </summary>
        private bool prepared_connect_ble = false;
        /// <summary>
        /// False until the first Next press; selects whether Next starts device detection or the
        /// update itself.
        /// </summary>
        private bool mbToUpdate = false;
        /// <summary>
        /// Version string read over HID; compare_with_version parses it with System.Version.
        /// </summary>
        private string current_fw_version = string.Empty;
        /// <summary>
        /// Guards BleManager_FoundDevice so only the first matching advertisement gets a connect
        /// attempt.
        /// </summary>
        private bool bFirst = false;


        /// <summary>
        /// OTA mode byte sent as TLV 0x04 in the status request; it stays 0 in this code.
        /// </summary>
        int mOTAMode = 0;
        /// <summary>
        /// Set from bit 0 of the feature byte (TLV type 9) in the upgrade response; chooses the CRC
        /// package format.
        /// </summary>
        bool remoteCRCSupport = false;
        int mWaitTimeout = 0;
        int mRestartTimeout = 0;
        int mInterval = 0;
        /// <summary>
        /// When 1, ota_require_image_data echoes each image-data request back as command 3 before
        /// sending packages.
        /// </summary>
        int mAckEnable = 0;
        /// <summary>
        /// Size in bytes of speakerfw.bin, set each time the file is read; divisor for the progress
        /// percentage.
        /// </summary>
        int mFileLength = 0;

        int mBatteryThreshold = 30;
        /// <summary>
        /// Receives the 16 bytes at offset 0x38 of the firmware file in getOTAFileVersion; sent
        /// verbatim as TLV 0x03.
        /// </summary>
        byte[] mVRAM = new byte[16];

        /// <summary>
        /// Transfer phase, written by the BLE handlers and read by the timeout worker on another
        /// thread; PREPARE and TRANSFER_SEND are the two states it times.
        /// </summary>
        eSTATE state = eSTATE.STATE_NULL;


        /// <summary>
        /// Package size in bytes; 256 until the negotiation response replaces it. readFile splits
        /// requested ranges into units of this size.
        /// </summary>
        int mOtaUnits = 256;

        /// <summary>
        /// True from the second Next press until validation passes or retries run out; command 3
        /// requests are only served while it is set.
        /// </summary>
        bool mbUpgrade = false;

        /// <summary>
        /// Number of status re-sends made after a 3 s send stall; the worker fails the update once
        /// it exceeds 2.
        /// </summary>
        int mRetryTimes = 0;

        /// <summary>
        /// Time of the last status request or package send; the timeout worker measures stalls from
        /// it.
        /// </summary>
        DateTime mStartTime = DateTime.Now;


        /// <summary>
        /// Firmware image in the application base directory; read on each request and deleted in
        /// FormClosing.
        /// </summary>
        string speaker_fw_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "speakerfw.bin";

        public Form_Update()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets localized texts and the header, resets the page, then starts the transfer-timeout
        /// worker, which idles while state is STATE_NULL and mbUpgrade is false and runs until
        /// FormClosing cancels it.
        /// </summary>
        private void Form_Update_Load(object sender, EventArgs e)
        {
            this.buttonCancel.Text = ResourceStr.cancel;
            this.buttonNext.Text = ResourceStr.update;

            // Paints through an off-screen buffer, which reduces flicker when the background image
            // and transparent labels are redrawn.
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            this.BackgroundImage = WelsaTec.Properties.Resources.JolinT3_Steps1;
            // Header and window caption share the localized title with the product name
            // upper-cased.
            this.labelHeader.Text = this.Text = String.Format(ResourceStr.Title, Common.updateInfo.product_name.ToUpper());
            this.labelHeader.ForeColor = Common.greendarktheme;

            if (Common.fordummy)
            {
                this.labelHeader.Text += "(DUMMY)";
            }

            OnInitialization();

            if (!this.backgroundWorker_transfer_timeout.IsBusy)
                this.backgroundWorker_transfer_timeout.RunWorkerAsync();
        }

        /// <summary>
        /// Resets the page to its first step: hides the version, prompt and progress controls,
        /// picks instruction texts by device PID, and gives Next its enabled initial look.
        /// </summary>
        private void OnInitialization()
        {
            this.BackgroundImage = WelsaTec.Properties.Resources.JolinT3_Steps1;

            this.label_cur_ver.Visible = false;
            this.label_target_ver.Visible = false;
            this.label_cur_ver.ForeColor = Common.lightgray;
            this.label_target_ver.ForeColor = Common.lightgray;
            this.labelPromptMessage.Visible = false;
            this.labelUpdatefw.Visible = false;
            this.labelUpdateprogress.Visible = false;
            this.progressBarupdate.Visible = false;

            // T2 and T3 PIDs get their own wording; any other PID falls to the last branch.
            if (Common.updateInfo.HID_PID == Common.updateInfo.PID_JolinT2)
            {
                labelConnectAnotherSpeaker.Text = ResourceStr.connectspeakerstosubwoofer;
                labelDevicePowerOn.Text = ResourceStr.plugintopower;
            }
            else if (Common.updateInfo.HID_PID == Common.updateInfo.PID_JolinT3)
            {
                labelConnectAnotherSpeaker.Text = ResourceStr.connectanotherspeaker;
                labelDevicePowerOn.Text = ResourceStr.connectpoweradapter;
            }
            else
            {
                labelConnectAnotherSpeaker.Text = ResourceStr.connectanotherspeaker;
                labelDevicePowerOn.Text = ResourceStr.plugintopower;
            }

            labelConnectUSB.Text = ResourceStr.connectusbcable;

            this.labelConnectAnotherSpeaker.ForeColor = Common.lightgray;
            this.labelDevicePowerOn.ForeColor = Common.lightgray;
            this.labelConnectUSB.ForeColor = Common.lightgray;

            buttonNext.Enabled = true;
            buttonNext.Text = ResourceStr.next;
            buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_normal;
            buttonNext.ForeColor = Common.btnfontcolor;
            // Applies the culture from CLocalize to the UI thread so later ResourceStr lookups use
            // it.
            CLocalize loc = CLocalize.getInstance();
            Thread.CurrentThread.CurrentUICulture = loc.getCulture();
        }

        /// <summary>
        /// Each tick stops the timer first, so it fires once per start, then highlights the USB
        /// step and starts HID detection as the first Next press does.
        /// </summary>
        private void timer_Power_Tick(object sender, EventArgs e)
        {
            timer_Power.Enabled = false;
            timer_Power.Stop();

            labelDevicePowerOn.ForeColor = Common.lightgray;
            labelConnectUSB.ForeColor = Common.greendarktheme;

            add_device_listener();
            // Checks once immediately, so a device already plugged in is found without waiting for
            // an arrival event.
            device_hid_is_connected(true);
        }

        private void Form_Update_MouseDown(object sender, MouseEventArgs e)
        {
            lastPoint = new Point(e.X, e.Y);
        }

        private void Form_Update_Shown(object sender, EventArgs e)
        {
            // Default next page until Cancel, a result or the retry choice replaces it.
            Common.NextPage = PageIndex.FormCongratulation;

            // title width
            float nScale = this.Width / 730.0f;

            // Shrinks the header font one point at a time until it fits beside the logo; the logo
            // width is scaled by window width over the 730 px design width, e.g. a 1095 px window
            // gives nScale 1.5.
            while (this.labelHeader.Width > this.Width - (Common.logowidth * nScale) - 50)
            {
                this.labelHeader.Font = new Font(this.labelHeader.Font.FontFamily, this.labelHeader.Font.Size - 1);
            }

            // Anchors Next 40 px from the right edge and Common.hspacebtnbottom above the bottom;
            // Cancel sits to its left, Common.wspacebutton apart.
            this.buttonNext.Location = new Point(this.Size.Width - this.buttonNext.Width - 40, this.Size.Height - this.buttonNext.Height - Common.hspacebtnbottom);
            this.buttonCancel.Location = new Point(this.buttonNext.Location.X - Common.wspacebutton - this.buttonCancel.Width, this.buttonNext.Location.Y);
        }

        private void Form_Update_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Moves the window by the cursor's offset from the mouse-down point, so the
                // borderless form can be dragged.
                this.Left += e.X - lastPoint.X;
                this.Top += e.Y - lastPoint.Y;
            }
        }

        private void buttonCancel_MouseEnter(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = WelsaTec.Properties.Resources.button_cancel_hover;
        }

        private void buttonCancel_MouseLeave(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = WelsaTec.Properties.Resources.button_cancel_normal;
        }

        /// <summary>
        /// Closes the page with Common.NextPage set to Close.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = WelsaTec.Properties.Resources.button_cancel_clicked;
            Common.NextPage = PageIndex.Close;
            Close();
        }

        private void buttonNext_MouseEnter(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_hover;
        }

        private void buttonNext_MouseLeave(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_normal;
        }

        /// <summary>
        /// Next has two phases keyed by mbToUpdate: the first press switches to the
        /// device-detection step, the second starts the OTA update.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (!mbToUpdate)
            {
                mbToUpdate = true;

                // Next is disabled here and re-enabled only by compare_with_version when the
                // device firmware is older than the target.
                buttonNext.Enabled = false;
                this.BackgroundImage = WelsaTec.Properties.Resources.JolinT2T3_Steps2;
                buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.lightgray;
                buttonNext.Text = ResourceStr.update;

                labelConnectAnotherSpeaker.Text = ResourceStr.presspowerbutton;
                this.labelConnectAnotherSpeaker.ForeColor = Common.greendarktheme;

                this.labelDevicePowerOn.Visible = false;
                this.labelConnectUSB.Visible = false;

                // Starting the listener and then checking once covers both a device already
                // attached and one that arrives later.
                add_device_listener();

                device_hid_is_connected(true);
            }
            else
            {
                buttonNext.Enabled = false;
                buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.lightgray;

            
                // Parses the firmware file through Common.updateInfo with its expected size and
                // sector values; on failure the method returns with Next still disabled and no
                // update started.
                if (!Common.updateInfo.ParseFWFile(speaker_fw_path, Common.updateInfo.FILESIZE, Common.updateInfo.FWSECTOR))
                {
                    Console.WriteLine("no FW resource file.");
                    return;
                }

                // Reads the version and the VRAM block from the file header; must run before
                // checkRemoteStatus, which sends both.
                string fwVersion = getOTAFileVersion();

                this.labelPromptMessage.Visible = true;
                this.labelPromptMessage.ForeColor = Common.greendarktheme;
                this.labelPromptMessage.Text = ResourceStr.donotpoweroff;

                this.labelUpdatefw.Visible = true;
                this.labelUpdatefw.ForeColor = Common.lightgray;
                this.labelUpdatefw.Text = ResourceStr.updatefw;

                this.labelUpdateprogress.Visible = true;
                this.labelUpdateprogress.ForeColor = Common.lightgray;
                this.labelUpdateprogress.Text = "0%";

                this.progressBarupdate.Visible = true;
                progressBarupdate.Value = 0;
                progressBarupdate.Maximum = 100;
                progressBarupdate.Minimum = 0;

                // From here the timeout worker watches the transfer and command 3 requests are
                // served.
                mbUpgrade = true;

                Thread.Sleep(50);

                // Sends the status request; the speaker's reply (command 1) continues the sequence
                // in Sender_CharacteristicValueChanged.
                checkRemoteStatus(fwVersion, mOTAMode, mBatteryThreshold);
            }
        }

        /// <summary>
        /// Registers the device VID/PID with the listener, subscribes to its events and starts it
        /// on this window's handle.
        /// </summary>
        private void add_device_listener()
        {
            deviceVidPid = new Common.VidPid(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID);
            this.devlistener.AddDevice(this.deviceVidPid);
            this.devlistener.RaiseDeviceEvent += new EventHandler<DeviceListenerEvent>(this.Devlistener_RaiseDeviceEvent);
            this.devlistener.Start(Handle);
        }

        /// <summary>
        /// Runs for HID arrival and removal of the watched VID/PID; waits 500 ms after arrival or
        /// 300 ms after removal, then hands over to device_hid_is_connected.
        /// </summary>
        private void Devlistener_RaiseDeviceEvent(object sender, DeviceListenerEvent e)
        {
            // Ignored once the firmware version has been read and BLE has taken over.
            if (this.prepared_connect_ble)
                return;

            if (e.GetVidPid() == this.deviceVidPid)
            {
                if (e.IsConnected())
                {
                    Thread.Sleep(500);
                    device_hid_is_connected(true);
                }
                else
                {
                    Thread.Sleep(300);
                    device_hid_is_connected(false);
                }
            }
        }

        /// <summary>
        /// Handles a HID attach or detach on the UI thread. On attach it reads the firmware version
        /// over HID; a non-empty version moves the flow to BLE by ending HID handling and starting
        /// a scan, while an empty one leaves the page waiting for the next event.
        /// </summary>
        private void device_hid_is_connected(bool status)
        {
            if (InvokeRequired)
            {
                Action<bool> action = device_hid_is_connected;
                Invoke(action, new object[] { status });
                return;
            }

            if (status)
            {
                // Selects report id 7 on the protocol object before the version query.
                this.ixtelin.report_id_changed(7);

                string version = ixtelin.GetDevFwVersion(Common.updateInfo.HID_VID, Common.updateInfo.HID_PID, false);
                if (!string.IsNullOrEmpty(version))
                {
                    this.current_fw_version = version;

                    // Set before unsubscribing so any HID event already in flight is dropped as
                    // well.
                    this.prepared_connect_ble = true;
                    this.devlistener.RaiseDeviceEvent -= new EventHandler<DeviceListenerEvent>(this.Devlistener_RaiseDeviceEvent);
                    this.bleManager.FoundDevice += this.BleManager_FoundDevice;
                    this.bleManager.StartScan();
                }
                else
                {
                    // reset

                    this.label_cur_ver.Visible = false;
                    this.label_target_ver.Visible = false;
                }
            }
            else
            {
                // reset
                this.bleManager.FoundDevice -= this.BleManager_FoundDevice;
            }
        }

        /// <summary>
        /// Shows current and target versions on the UI thread and decides whether an update is
        /// offered.
        /// </summary>
        private void compare_with_version()
        {
            if (InvokeRequired)
            {
                Action action = compare_with_version;
                Invoke(action);
                return;
            }

            CLocalize loc = CLocalize.getInstance();
            Thread.CurrentThread.CurrentUICulture = loc.getCulture();

            this.labelConnectAnotherSpeaker.ForeColor = Common.lightgray;

            this.label_cur_ver.Visible = true;
            this.label_target_ver.Visible = true;
            this.label_cur_ver.Text = $"{ResourceStr.devicever} {this.current_fw_version}";
            this.label_target_ver.Text = $"{ResourceStr.latestversion} {Common.updateInfo.device_target_fw_version}";
            this.label_cur_ver.ForeColor = Common.lightgray;
            this.label_target_ver.ForeColor = Common.lightgray;

            // System.Version compares numerically by component, so 1.2.10 counts as newer than
            // 1.2.9; both strings must parse as two to four numeric parts or the constructor
            // throws.
            Version verDev = new Version(this.current_fw_version);
            Version verTarget = new Version(Common.updateInfo.device_target_fw_version);

            this.labelPromptMessage.Visible = true;
            // Only an older device re-enables Next; an equal or newer one gets the no-update
            // prompt and Next stays disabled.
            if (verDev < verTarget)
            {
                buttonNext.Enabled = true;
                buttonNext.BackgroundImage = WelsaTec.Properties.Resources.button_update_normal;
                this.label_target_ver.ForeColor = Common.greendarktheme;
                this.labelPromptMessage.Text = ResourceStr.anupdaterequired;
                this.labelPromptMessage.ForeColor = Common.greendarktheme;
            }
            else
            {
                this.labelPromptMessage.Text = ResourceStr.noupdaterequired;
                this.labelPromptMessage.ForeColor = Common.greendarktheme;
            }
        }

        /// <summary>
        /// Passes every window message to the device listener before default handling, which is how
        /// it sees device-change notifications for the handle given to Start.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            this.devlistener.Process(ref m);
            base.WndProc(ref m);
        }

        #region BLE

        /// <summary>
        /// Connects to the first advertised device whose name contains the broadcast name, compared
        /// case-insensitively; scanning stops first and later matches are ignored via bFirst.
        /// </summary>
        private void BleManager_FoundDevice(BleManager sender, BleDevice args)
        {
            if (args.Name.ToUpper().Contains(Common.updateInfo.broadcast_name.ToUpper()))
            {
                if (bFirst)
                    return;

                this.bleManager.StopScan();

                this.bleTemp.BleDevice = args;
                // Hooked before Connect so the connection result cannot be missed.
                this.bleTemp.BleDevice.ConnectionChanged += new BleDevice.ConnectionStateCallback(this.Args_ConnectionStateChanged);
                args.Connect();
                bFirst = true;
            }
        }

        /// <summary>
        /// On connect, waits 200 ms, subscribes to notifications and runs the version comparison;
        /// on a failed or dropped link before any connection, rescans after 500 ms.
        /// </summary>
        private void Args_ConnectionStateChanged(BleDevice sender, bool args)
        {
            // After the first successful connection all state changes, disconnects included, are
            // ignored here.
            if (this.ble_is_connected)
                return;

            if (args)
            {
                Thread.Sleep(200);

                this.ble_is_connected = true;
                this.bleTemp.BleDevice = sender;
                this.bleTemp.BleDevice.CharacteristicChanged += this.Sender_CharacteristicValueChanged;

                this.compare_with_version();
            }
            else
            {
                Thread.Sleep(500);
                this.bleManager.StartScan();
            }

            BeginInvoke((MethodInvoker)(() =>
            {
            }));
        }

        /// <summary>
        /// Entry point for every notification from the speaker. Byte 0 is the server id and byte 1
        /// the command id; each known command goes to its parser and others are dropped.
        /// </summary>
        private void Sender_CharacteristicValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, byte[] data)
        {
            if (data == null || data.Length < 2)
                return;

            Console.WriteLine($"Received Command Data: {Utils.byteToHexString(data)}");

            int ServerID = data[0];
            int CommandID = data[1];

            switch (CommandID)
            {
                // Command 1 answers the status request; on success the parameters request follows.
                case 1:
                    bool bRequestUpgradeRes = ota_cmd_request_upgrade(data);

                    if (bRequestUpgradeRes)
                    {
                        state = eSTATE.STATE_TRANSFERING;
                        requestRemoteParameters();
                    }
                    else
                    {
                        Console.WriteLine("Request OTA upgrade failed. Please try again.");
                    }

                    break;
                // Command 2 carries the negotiated parameters and is answered with the app-ready
                // notice.
                case 2:
                    ota_connect_negotiation(data);
                    break;
                // Command 3 asks for image data; requests outside an upgrade are ignored.
                case 3:
                    if (mbUpgrade)
                    {
                        state = eSTATE.STATE_TRANSFER_RECEIVE;
                        ota_require_image_data(data);
                    }
                    break;
                // Command 6 reports the image validation result.
                case 6:
                    ota_validate_image(data);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Keyword search for BLE devices through the view model; exceptions are logged and
        /// swallowed.
        /// </summary>
        private void backgroundWorker_search_ble_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.bleViewModel.DeviceList.Clear();
                this.bleViewModel.Name_Keywords = Common.updateInfo.broadcast_name;
                this.bleViewModel.SearchDevices();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"BLE: {ex.Message}");
            }
        }

        /// <summary>
        /// Waits 2 s, then opens the device by ble_id unless a connection was made meanwhile; as
        /// async void it returns at the first await, so the worker counts as finished before
        /// OpenDevice completes.
        /// </summary>
        private async void backgroundWorker_connect_ble_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(2000);
            if (ble_is_connected)
                return;

            await bleViewModel.OpenDevice(ble_id);
        }

        #endregion

        #region OTA_BT

        /// <summary>
        /// Frames a command as serverID, commandID, a 0x80 TLV whose length is the total size of
        /// the sub-TLVs, then the sub-TLVs in order. With none the result is five bytes, e.g. 09 02
        /// 80 00 00 for command 2.
        /// </summary>
        private byte[] assembleCommand(int serverID, int commandID, ArrayList subTLVs)
        {
            int TLVsLength = 0;
            if ((subTLVs != null) && (subTLVs.Count > 0))
            {
                foreach (byte[] bytes in subTLVs)
                {
                    TLVsLength += bytes.Length;
                }
            }

            // The length field is two little-endian bytes, so it holds 0 to 65535.
            byte[] tlvLengthBytes = assembleTLV(0x80, TLVsLength, null);
            byte[] command = new byte[2 + tlvLengthBytes.Length + TLVsLength];
            int j = 0;
            command[j++] = (byte)serverID;
            command[j++] = (byte)commandID;
            Array.Copy(tlvLengthBytes, 0, command, j, tlvLengthBytes.Length);
            j += tlvLengthBytes.Length;
            if ((subTLVs != null) && (subTLVs.Count > 0))
            {
                foreach (byte[] tlv in subTLVs)
                {
                    Array.Copy(tlv, 0, command, j, tlv.Length);
                    j += tlv.Length;
                }
            }

            return command;
        }

        /// <summary>
        /// Builds type, length low byte, length high byte, then the value. The length is written as
        /// given, not taken from value, e.g. type 0x01, length 4, value 01 02 00 05 gives 01 04 00
        /// 01 02 00 05.
        /// </summary>
        private byte[] assembleTLV(int type, int length, byte[] value)
        {
            byte[] bytes = null;
            int i = 0;
            if (value == null)
            {
                bytes = new byte[3];
            }
            else
            {
                bytes = new byte[3 + value.Length];
            }

            bytes[i++] = (byte)type;
            bytes[i++] = (byte)(length & 0xFF);
            bytes[i++] = (byte)((length >> 8) & 0xFF);
            if(value != null && value.Length > 0)
            {
                Array.Copy(value, 0, bytes, i, value.Length);
            }

            return bytes;
        }

        /// <summary>
        /// Sends the status request (server 9, command 1) that starts an OTA session, with sub-TLVs
        /// 0x01 version bytes, 0x02 two zero bytes, 0x03 the VRAM block, 0x04 the mode byte and
        /// 0x09 the value 1. Sizes 7+5+19+4+4 give 39 TLV bytes, so the command is 44 bytes with
        /// length bytes 27 00. Tried up to three times, 100 ms apart.
        /// </summary>
        private async void checkRemoteStatus(string fwVersion, int mode, int batteryThreshold)
        {
            ArrayList subTLVs = new ArrayList();

            byte[] finalTLV = null;

            byte[] tmpBytes = new byte[4];

            // valid data
            for (int i = 0; i < 4; ++i)
            {
                // Each of the first four dotted parts must be 0-255; fewer than four parts or a
                // larger number makes this throw.
                tmpBytes[i] = Convert.ToByte(fwVersion.Split('.')[i]);
            }

            finalTLV = assembleTLV(0x01, tmpBytes.Length, tmpBytes);
            subTLVs.Add(finalTLV);

            tmpBytes = new byte[2];
            finalTLV = assembleTLV(0x02, 0x02, tmpBytes);
            subTLVs.Add(finalTLV);

            finalTLV = assembleTLV(0x03, mVRAM.Length, mVRAM);
            subTLVs.Add(finalTLV);

            byte[] byte_mode = { (byte)mode };
            finalTLV = assembleTLV(0x04, 1, byte_mode);
            subTLVs.Add(finalTLV);

            byte[] byte_crc = { 1 };
            finalTLV = assembleTLV(0x09, 1, byte_crc);
            subTLVs.Add(finalTLV);
            int serverID = 0x09;
            int commandID = 0x01;

            byte[] bytes = assembleCommand(serverID, commandID, subTLVs);
            Console.WriteLine("Check Remote Status: " + Utils.byteToHexString(bytes));

            // Set before the first await, so the timeout worker's 8 s PREPARE clock starts as soon
            // as this method returns to its caller.
            state = eSTATE.STATE_PREPARE;
            mStartTime = DateTime.Now;

            for (int i = 0; i < 3; ++i)
            {
                if (await this.bleTemp.BleDevice.SendCommand(bytes))
                    break;
                await Task.Delay(100);
            }
        }

        private string getOTAFileVersion()
        {
            byte[] srcBytes = File.ReadAllBytes(speaker_fw_path);
            mFileLength = srcBytes.Length;
            
            byte[] tmpBytes = new byte[4];
            Array.Copy(srcBytes, 0x0C, tmpBytes, 0, 4);

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                if (i > 0)
                    builder.Append('.');
                builder.Append(tmpBytes[i].ToString("D"));
            }

            Array.Copy(srcBytes, 0x38, mVRAM, 0, mVRAM.Length);

            return builder.ToString();
        }

        private void backgroundWorker_ble_update_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Sends command 2 with no sub-TLVs (09 02 80 00 00) to ask the speaker for transfer
        /// parameters, up to three attempts.
        /// </summary>
        private async void requestRemoteParameters()
        {
            int serverID = 0x09;
            int commandID = 0x02;
            byte[] bytes = assembleCommand(serverID, commandID, null);
            Console.WriteLine("Request Remote Parameters: " + Utils.byteToHexString(bytes));

            state = eSTATE.STATE_TRANSFERING;

            for (int i = 0; i < 3; i++)
            {
                if (await this.bleTemp.BleDevice.SendCommand(bytes))
                    break;
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Parses the reply to the status request. The TLV block length is the little-endian word
        /// at bytes 3-4 and the block starts at byte 5. Its first TLV must be type 0x7F with a
        /// 4-byte error code; the rest fill RemoteStatus. Returns false on short data or another
        /// first type.
        /// </summary>
        private bool ota_cmd_request_upgrade(byte[] data)
        {
            // 12 bytes is the 5-byte header plus the 3-byte 0x7F TLV header and its 4-byte error
            // code.
            if (data == null || data.Length < 12)
            {
                return false;
            }

            int tlvsLength = data[3] + (data[4] << 8);
            if (tlvsLength < 7 || tlvsLength > data.Length - 5)
            {
                return false;
            }

            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);

            int i = 0;
            if (tlvs[i] != 0x7F)
            {
                // not success
                return false;
            }

            // Skips the 0x7F TLV header; the error code is only logged, success is judged by the
            // type alone.
            i += 1 + 2;
            Console.WriteLine("error code: " + Utils.byteArrayToInt(tlvs, i));

            i += 4;
            while (i < tlvs.Length)
            {
                // type(1Byte)+length(2Bytes)
                if (tlvs.Length - i < 3)
                    break;

                int type = tlvs[i++];
                int length = tlvs[i++];

                length += tlvs[i] << 8;
                i++;

                // Types 8, 4 and 9 are read as 4, 1 and 1 bytes whatever their length field says;
                // other types use the length field. A field that would run past the block ends
                // parsing, keeping what was read so far.
                int fieldLength = (type == 8) ? 4 : (type == 4 || type == 9) ? 1 : length;
                if (fieldLength > tlvs.Length - i)
                    break;

                switch (type)
                {
                    case 4:
                        RemoteStatus.batteryThreshold = tlvs[i++];
                        break;
                    case 5:
                        byte[] versionName = new byte[length];
                        Array.Copy(tlvs, i, versionName, 0, length);

                        RemoteStatus.versionName = Utils.byteToHexString(versionName);
                        i += length;
                        break;
                    case 6:
                        byte[] boardName = new byte[length];
                        Array.Copy(tlvs, i, boardName, 0, length);

                        RemoteStatus.boardName = BitConverter.ToString(boardName);
                        i += length;
                        break;
                    case 7:
                        byte[] hardwareRev = new byte[length];
                        Array.Copy(tlvs, i, hardwareRev, 0, length);

                        RemoteStatus.hardwareRev = Utils.byteToHexString(hardwareRev);
                        i += length;
                        break;
                    case 8:
                        RemoteStatus.versionCode = Utils.byteArrayToInt(tlvs, i);
                        i += 4;
                        break;
                    case 9:
                        RemoteStatus.featureSupport = tlvs[i++];
                        // Bit 0 of the feature byte selects the CRC package format (command 0x0B)
                        // in ota_require_image_data.
                        remoteCRCSupport = (RemoteStatus.featureSupport & 0x00000001) == 0x00000001;

                        break;
                    default:
                        i += length;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads five fixed-position TLVs from command 2: wait timeout, restart timeout, package
        /// size and interval (two bytes each) and ack flag (one byte). Each value follows a 3-byte
        /// TLV header, so they start at block offsets 3, 8, 13, 18 and 23, hence the 24-byte
        /// minimum. It then tells the speaker the app is ready.
        /// </summary>
        private void ota_connect_negotiation(byte[] data)
        {
            if (data == null || data.Length < 27)
                return;

            int tlvsLength = data[3] + (data[4] << 8);
            if (tlvsLength < 24 || tlvsLength > data.Length - 5)
                return;

            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);

            int i = 3;
            mWaitTimeout = Utils.byteArrayToShort(tlvs, i);
            i += 2;
            i += 3;
            mRestartTimeout = Utils.byteArrayToShort(tlvs, i);
            i += 2;
            i += 3;
            // Replaces the 256-byte default; readFile cuts packages to this size.
            mOtaUnits = Utils.byteArrayToShort(tlvs, i);
            i += 2;
            i += 3;
            mInterval = Utils.byteArrayToShort(tlvs, i);
            i += 2;
            i += 3;
            mAckEnable = Utils.byteToInt(tlvs[i]);
            i += 1;

            notifyRemoteAppReady(0x01);
        }

        /// <summary>
        /// Serves one image-data request. Block offsets 3 and 10 hold the file offset and byte
        /// count of the range; a TLV at 14 carries the bitmap size at 15-16 and the bitmap from 17.
        /// Packages chosen by readFile are sent in order, numbered from 0 within this request, and
        /// progress is updated after the last one.
        /// </summary>
        private async void ota_require_image_data(byte[] data)
        {
            if (data == null || data.Length < 17)
                return;

            int tlvsLength = data[3] + (data[4] << 8);
            if (tlvsLength > data.Length - 5)
                return;

            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);

            // With acks enabled the request block is echoed back unchanged as command 3 before any
            // package is sent.
            if (mAckEnable == 1)
            {
                byte[] ackBytes = new byte[5 + tlvs.Length];
                ackBytes[0] = 0x09;
                ackBytes[1] = 0x03;
                ackBytes[2] = 0x80;
                ackBytes[3] = (byte)tlvs.Length;
                ackBytes[4] = (byte)(tlvs.Length >> 8);
                Array.Copy(tlvs, 0, ackBytes, 5, tlvs.Length);

                for (int n = 0; n < 3; n++)
                    if (await bleTemp.BleDevice.SendCommand(ackBytes))
                        break;
                    else
                        await Task.Delay(100);
                ackBytes = null;
            }

            // 14 bytes are needed for the offset and length fields; a block of 17 bytes or fewer
            // has no bitmap and nothing is sent.
            if (tlvs.Length < 14)
                return;

            int i = 3;
            int offset = Utils.byteArrayToInt(tlvs, i);
            i += 4;

            i += 3;
            int length = Utils.byteArrayToInt(tlvs, i);
            i += 4;

            Console.WriteLine("Offset: " + offset + " | length: " + length + " | File Length: " + mFileLength);

            if (tlvs.Length > 17)
            {
                i += 1;
                int bitmapLength = Utils.byteArrayToShort(tlvs, i);
                i += 2;

                // The bitmap must fit wholly in the block; otherwise nothing is sent.
                if (tlvs.Length >= 17 + bitmapLength)
                {
                    byte[] bitmap = new byte[bitmapLength];
                    for (int n = 0; n < bitmapLength; n++)
                    {
                        bitmap[n] = tlvs[i++];
                    }

                    ArrayList packageBytes = readFile(offset, length, bitmap);
                    if (packageBytes == null)
                        return;

                    i = 0;
                    foreach (byte[] tmpBytes in packageBytes)
                    {
                        int tmpLength = tmpBytes.Length;
                        byte[] bytes;

                        // CRC format: 09 0B 80, a length of data+5 covering the sequence byte and
                        // 4-byte CRC, the sequence byte, the CRC32 of the data with its byte order
                        // reversed, then the data. A 256-byte package gives length 261, written 05
                        // 01.
                        if (this.remoteCRCSupport)
                        {
                            bytes = new byte[10 + tmpLength];
                            bytes[0] = 0x09;
                            bytes[1] = 0x0B;
                            bytes[2] = 0x80;
                            bytes[3] = (byte)(tmpLength + 1 + 4);
                            bytes[4] = (byte)((tmpLength + 1 + 4) >> 8);
                            bytes[5] = (byte)(i % 256);

                            Force.Crc32.Crc32Algorithm crcClass = new Force.Crc32.Crc32Algorithm();
                            byte[] hashBytes = crcClass.ComputeHash(tmpBytes);
                            Array.Reverse(hashBytes);
                            Array.Copy(hashBytes, 0, bytes, 6, 4);
                            Array.Copy(tmpBytes, 0, bytes, 10, tmpLength);
                        }
                        else
                        {
                            // Plain format: 09 04 80, a length of data+1, the sequence byte, then
                            // the data; a 256-byte package gives length 257, written 01 01.
                            bytes = new byte[6 + tmpLength];
                            bytes[0] = 0x09;
                            bytes[1] = 0x04;
                            bytes[2] = 0x80;
                            bytes[3] = (byte)(tmpLength + 1);
                            bytes[4] = (byte)((tmpLength + 1) >> 8);
                            bytes[5] = (byte)(i % 256);

                            Array.Copy(tmpBytes, 0, bytes, 6, tmpLength);
                        }

                        // Marks a send and restarts the stall clock; the timeout worker acts if no
                        // newer send happens within 3 s.
                        state = eSTATE.STATE_TRANSFER_SEND;
                        mStartTime = DateTime.Now;

                        bool bRes = false;
                        for (int n = 0; n < 3; n++)
                        {
                            bRes = await bleTemp.BleDevice.SendCommand(bytes);
                            if (bRes)
                                break;

                            await Task.Delay(100);
                        }

                        Console.WriteLine($"Send Package {bRes}: {Utils.byteToHexString(bytes)}");

                        i++;
                    }

                    // Progress is the end of the served range as a percentage of the file, clamped
                    // to 0-100, e.g. offset 8192, length 4096 and a 16384-byte file give 75.
                    int progress = (int)Math.Max(0L, Math.Min(100L, ((long)offset + length) * 100 / mFileLength));
                    UpdateProgress(progress);
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread and shows the percentage on both the bar and the label.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            if (InvokeRequired)
            {
                Action<int> action = UpdateProgress;
                Invoke(action, new object[] { progress });
                return;
            }

            progressBarupdate.Value = progress;
            this.labelUpdateprogress.Text = $"{progress:D}%";
        }

        /// <summary>
        /// Reads the verdict at block offset 3, after a 3-byte TLV header. 1 ends the upgrade as
        /// passed; any other value re-sends command 6 with no TLVs, up to three tries.
        /// </summary>
        private async void ota_validate_image(byte[] data)
        {
            if (data == null || data.Length < 7)
                return;

            int tlvsLength = data[3] + (data[4] << 8);
            if (tlvsLength < 4 || tlvsLength > data.Length - 5)
                return;

            byte[] tlvs = new byte[tlvsLength];
            Array.Copy(data, 5, tlvs, 0, tlvs.Length);

            int i = 3;


            if (Utils.byteToInt(tlvs[i]) == 0x01)
            {
                // Cleared first so the timeout worker stops timing the transfer.
                mbUpgrade = false;

                OnUpdatePassOrFail(true); // update OK

                state = eSTATE.STATE_PASS;
            }
            else
            {
                byte[] bytes = assembleCommand(0x09, 0x06, null);

                for (int n = 0; n < 3; n++)
                {
                    if (await bleTemp.BleDevice.SendCommand(bytes))
                        break;

                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Ends the BLE session on the UI thread and picks the next page: pass goes to the
        /// congratulation page at 100 %, fail asks the user via OnRetry.
        /// </summary>
        private void OnUpdatePassOrFail(bool status)
        {
            if (InvokeRequired)
            {
                Action<bool> action = OnUpdatePassOrFail;
                Invoke(action, new object[] { status });
                return;
            }

            try
            {
                CLocalize loc = CLocalize.getInstance();
                Thread.CurrentThread.CurrentUICulture = loc.getCulture();

                // Disconnects and drops the device first; if that throws, the catch makes the same
                // pass or fail choice without the 100 % update.
                bleTemp.BleDevice.Disconnect();
                bleTemp.BleDevice = null;

                if (status)
                {
                    UpdateProgress(100);

                    state = eSTATE.STATE_TRANSFERED;

                    Common.NextPage = PageIndex.FormCongratulation;
                    Close();
                    Thread.Sleep(100);
                }
                else
                {
                    OnRetry();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                if (status)
                {
                    state = eSTATE.STATE_TRANSFERED;

                    Common.NextPage = PageIndex.FormCongratulation;
                    Close();
                    Thread.Sleep(100);
                }
                else
                {
                    OnRetry();
                }
            }
        }

        /// <summary>
        /// Turns a requested range and bitmap into packages. Each index from
        /// Utils.getZeroBitIndexMap names a package of mOtaUnits bytes at offset + index *
        /// mOtaUnits; the last may be shorter. E.g. offset 1024, length 600, 256-byte units and
        /// indices 0 and 2 give 256 bytes from 1024 and 88 from 1536. Returns null for an empty
        /// file or a non-positive unit size.
        /// </summary>
        private ArrayList readFile(int offset, int length, byte[] bitmap)
        {
            // Comparing server's bitmap with locally-built bitmap to select which package to be sent next
            byte[] srcBytes = File.ReadAllBytes(speaker_fw_path);
            mFileLength = srcBytes.Length;

            if (mFileLength <= 0 || mOtaUnits <= 0)
                return null;


            int[] ZeroBitIndexMap = Utils.getZeroBitIndexMap(bitmap);
            int zeroBitNum = ZeroBitIndexMap.Length;
            ArrayList rtnBytes = new ArrayList();

            for (int i = 0; i < zeroBitNum; i++)
            {
                // Calculate the data length remained
                long remainLength = length - (long)ZeroBitIndexMap[i] * mOtaUnits;

                // The first index at or beyond the requested length ends the list.
                if (remainLength <= 0)
                {
                    break;
                }

                long pkgFileOffset = offset + (long)ZeroBitIndexMap[i] * mOtaUnits;
                int validCount = (remainLength > mOtaUnits) ? mOtaUnits : (int)remainLength;

                byte[] tmpBytes = new byte[mOtaUnits];

                // A package that would run past the end of the file ends the list, keeping earlier
                // packages.
                if (pkgFileOffset < 0 || srcBytes.Length < pkgFileOffset + validCount)
                    break;

                Array.Copy(srcBytes, (int)pkgFileOffset, tmpBytes, 0, validCount);

                byte[] validTmpBytes = new byte[validCount];
                Array.Copy(tmpBytes, 0, validTmpBytes, 0, validCount);
                rtnBytes.Add(validTmpBytes);
            }

            return rtnBytes;
        }

        /// <summary>
        /// Sends command 9 with one TLV 0x01 holding the given state byte; for 1 the frame is 09 09
        /// 80 04 00 01 01 00 01. Up to three attempts, 100 ms apart.
        /// </summary>
        private async void notifyRemoteAppReady(int state)
        {
            ArrayList subTLVs = new ArrayList();
            byte[] finalTLV = null;
            byte[] tmpBytes = { (byte)state };
            finalTLV = assembleTLV(0x01, 1, tmpBytes);
            subTLVs.Add(finalTLV);
            int serverID = 0x09;
            int commandID = 0x09;
            byte[] bytes = assembleCommand(serverID, commandID, subTLVs);
            Console.WriteLine("Notify Remote App Ready: " + Utils.byteToHexString(bytes));

            for (int i = 0; i < 3; i++)
            {
                if (await bleTemp.BleDevice.SendCommand(bytes))
                    break;
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Runs for the form's lifetime on a worker thread, polling every 50 ms. During an upgrade
        /// a 3 s gap after a package send re-sends the status request, up to three times before
        /// failing; a PREPARE phase older than 8 s breaks the loop and reports failure.
        /// Cancellation returns without reporting.
        /// </summary>
        private void backgroundWorker_transfer_timeout_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                Thread.Sleep(50);

                // The page is closing: it neither waits nor fails any more.
                if (this.backgroundWorker_transfer_timeout.CancellationPending)
                    return;

                if (mbUpgrade)
                {
                    if (state == eSTATE.STATE_TRANSFER_SEND)
                    {
                        TimeSpan ts = DateTime.Now - mStartTime;
                        if (ts.TotalSeconds > 3)
                        {
                            // retry
                            if (mRetryTimes > 2)
                            {
                                // retry times limitation
                                mRetryTimes = 0;

                                mbUpgrade = false;
                                OnUpdatePassOrFail(false); // update failed

                                return;
                            }

                            // The resend restarts the session from the status request, which also
                            // puts state back to PREPARE, so the 8 s limit then applies too.
                            string fwVersion = getOTAFileVersion();
                            checkRemoteStatus(fwVersion, mOTAMode, mBatteryThreshold);
                            mRetryTimes++;
                        }
                    }
                }

                // Checked whether or not mbUpgrade is set.
                if (state == eSTATE.STATE_PREPARE)
                {
                    TimeSpan ts = DateTime.Now - mStartTime;
                    if (ts.TotalSeconds > 8)
                    {
                        break;
                    }
                }
            }

            OnUpdatePassOrFail(false); // update failed
        }

        /// <summary>
        /// Marshals to the UI thread and reports failure.
        /// </summary>
        private void OnPreparedTimeout()
        {
            if (InvokeRequired)
            {
                Action action = OnPreparedTimeout;
                Invoke(action);
                return;
            }

            OnUpdatePassOrFail(false);
        }

        #endregion

        #region others

        /// <summary>
        /// Runs two collections with finalizers between them, then on Windows NT asks the OS to
        /// trim the working set; -1 for both sizes removes as many pages as possible.
        /// </summary>
        private void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        #endregion

        /// <summary>
        /// Asks Retry or Cancel; Retry resets state and closes toward the retry page, Cancel closes
        /// toward Close.
        /// </summary>
        private void OnRetry()
        {
            if (MessageBox.Show(ResourceStr.updatefail, this.labelHeader.Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
            {
                Thread.Sleep(100);
                state = eSTATE.STATE_NULL;
                Common.NextPage = PageIndex.FormRetry;
                Close();
            }
            else
            {
                Common.NextPage = PageIndex.Close;
                Close();
            }
        }

        /// <summary>
        /// Deletes the firmware file, frees memory and asks the timeout worker to stop; the worker
        /// sees the request on its next 50 ms poll.
        /// </summary>
        private void Form_Update_FormClosing(object sender, FormClosingEventArgs e)
        {
            FileInfo file = new FileInfo(speaker_fw_path);
            if (file.Exists)
            {
                file.Delete();
            }

            FlushMemory();

            if (this.backgroundWorker_transfer_timeout.IsBusy)
                this.backgroundWorker_transfer_timeout.CancelAsync();
        }
    }
}
