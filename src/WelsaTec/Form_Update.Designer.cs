namespace WelsaTec
{
    partial class Form_Update
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Update));
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelUpdatefw = new System.Windows.Forms.Label();
            this.labelUpdateprogress = new System.Windows.Forms.Label();
            this.label_target_ver = new System.Windows.Forms.Label();
            this.label_cur_ver = new System.Windows.Forms.Label();
            this.labelPromptMessage = new System.Windows.Forms.Label();
            this.progressBarupdate = new CustomProgressBar.CustomProgressBar();
            this.labelDevicePowerOn = new System.Windows.Forms.Label();
            this.labelConnectUSB = new System.Windows.Forms.Label();
            this.backgroundWorker_search_ble = new System.ComponentModel.BackgroundWorker();
            this.timer_Power = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker_connect_ble = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker_ble_update = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker_transfer_timeout = new System.ComponentModel.BackgroundWorker();
            this.buttonCancel = new CustomerFirmwareUpdater.MyButton();
            this.buttonNext = new CustomerFirmwareUpdater.MyButton();
            this.labelConnectAnotherSpeaker = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeader.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelHeader.Location = new System.Drawing.Point(35, 30);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(356, 24);
            this.labelHeader.TabIndex = 50;
            this.labelHeader.Text = "IXTELIN TURRET FIRMWARE UPDATER";
            // 
            // labelUpdatefw
            // 
            this.labelUpdatefw.BackColor = System.Drawing.Color.Transparent;
            this.labelUpdatefw.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelUpdatefw.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUpdatefw.Location = new System.Drawing.Point(32, 501);
            this.labelUpdatefw.Name = "labelUpdatefw";
            this.labelUpdatefw.Size = new System.Drawing.Size(109, 18);
            this.labelUpdatefw.TabIndex = 56;
            this.labelUpdatefw.Text = "Updating...";
            this.labelUpdatefw.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelUpdatefw.Visible = false;
            // 
            // labelUpdateprogress
            // 
            this.labelUpdateprogress.BackColor = System.Drawing.Color.Transparent;
            this.labelUpdateprogress.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelUpdateprogress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUpdateprogress.Location = new System.Drawing.Point(614, 501);
            this.labelUpdateprogress.Name = "labelUpdateprogress";
            this.labelUpdateprogress.Size = new System.Drawing.Size(69, 18);
            this.labelUpdateprogress.TabIndex = 55;
            this.labelUpdateprogress.Text = "0%";
            this.labelUpdateprogress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelUpdateprogress.Visible = false;
            // 
            // label_target_ver
            // 
            this.label_target_ver.BackColor = System.Drawing.Color.Transparent;
            this.label_target_ver.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_target_ver.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_target_ver.Location = new System.Drawing.Point(36, 606);
            this.label_target_ver.Name = "label_target_ver";
            this.label_target_ver.Size = new System.Drawing.Size(310, 30);
            this.label_target_ver.TabIndex = 54;
            this.label_target_ver.Text = "Latest Version:";
            this.label_target_ver.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_target_ver.Visible = false;
            // 
            // label_cur_ver
            // 
            this.label_cur_ver.BackColor = System.Drawing.Color.Transparent;
            this.label_cur_ver.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_cur_ver.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_cur_ver.Location = new System.Drawing.Point(36, 571);
            this.label_cur_ver.Name = "label_cur_ver";
            this.label_cur_ver.Size = new System.Drawing.Size(310, 30);
            this.label_cur_ver.TabIndex = 53;
            this.label_cur_ver.Text = "Current Version:";
            this.label_cur_ver.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_cur_ver.Visible = false;
            // 
            // labelPromptMessage
            // 
            this.labelPromptMessage.BackColor = System.Drawing.Color.Transparent;
            this.labelPromptMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPromptMessage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPromptMessage.Location = new System.Drawing.Point(32, 462);
            this.labelPromptMessage.Name = "labelPromptMessage";
            this.labelPromptMessage.Size = new System.Drawing.Size(651, 23);
            this.labelPromptMessage.TabIndex = 52;
            this.labelPromptMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelPromptMessage.Visible = false;
            // 
            // progressBarupdate
            // 
            this.progressBarupdate.BackColor = System.Drawing.Color.Transparent;
            this.progressBarupdate.IsIndeterminate = false;
            this.progressBarupdate.Location = new System.Drawing.Point(32, 528);
            this.progressBarupdate.Margin = new System.Windows.Forms.Padding(0);
            this.progressBarupdate.Maximum = 100;
            this.progressBarupdate.Minimum = 0;
            this.progressBarupdate.Name = "progressBarupdate";
            this.progressBarupdate.ProgressBarBorderColor = System.Drawing.Color.Transparent;
            this.progressBarupdate.ProgressBarColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(214)))), ((int)(((byte)(44)))));
            this.progressBarupdate.ProgressFont = new System.Drawing.Font("Arial", 10F);
            this.progressBarupdate.Size = new System.Drawing.Size(651, 15);
            this.progressBarupdate.TabIndex = 57;
            this.progressBarupdate.Value = 0;
            this.progressBarupdate.Visible = false;
            // 
            // labelDevicePowerOn
            // 
            this.labelDevicePowerOn.BackColor = System.Drawing.Color.Transparent;
            this.labelDevicePowerOn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelDevicePowerOn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelDevicePowerOn.Location = new System.Drawing.Point(298, 289);
            this.labelDevicePowerOn.Name = "labelDevicePowerOn";
            this.labelDevicePowerOn.Size = new System.Drawing.Size(348, 57);
            this.labelDevicePowerOn.TabIndex = 58;
            this.labelDevicePowerOn.Text = "Power on your device.";
            this.labelDevicePowerOn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelConnectUSB
            // 
            this.labelConnectUSB.BackColor = System.Drawing.Color.Transparent;
            this.labelConnectUSB.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelConnectUSB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelConnectUSB.Location = new System.Drawing.Point(298, 445);
            this.labelConnectUSB.Name = "labelConnectUSB";
            this.labelConnectUSB.Size = new System.Drawing.Size(348, 57);
            this.labelConnectUSB.TabIndex = 59;
            this.labelConnectUSB.Text = "Power on your device.";
            this.labelConnectUSB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // backgroundWorker_search_ble
            // 
            this.backgroundWorker_search_ble.WorkerSupportsCancellation = true;
            this.backgroundWorker_search_ble.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_search_ble_DoWork);
            // 
            // timer_Power
            // 
            this.timer_Power.Tick += new System.EventHandler(this.timer_Power_Tick);
            // 
            // backgroundWorker_connect_ble
            // 
            this.backgroundWorker_connect_ble.WorkerSupportsCancellation = true;
            this.backgroundWorker_connect_ble.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_connect_ble_DoWork);
            // 
            // backgroundWorker_ble_update
            // 
            this.backgroundWorker_ble_update.WorkerSupportsCancellation = true;
            this.backgroundWorker_ble_update.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_ble_update_DoWork);
            // 
            // backgroundWorker_transfer_timeout
            // 
            this.backgroundWorker_transfer_timeout.WorkerSupportsCancellation = true;
            this.backgroundWorker_transfer_timeout.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_transfer_timeout_DoWork);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.buttonCancel.BackgroundImage = global::WelsaTec.Properties.Resources.button_cancel_normal;
            this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonCancel.EnabledSet = true;
            this.buttonCancel.FlatAppearance.BorderSize = 0;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.buttonCancel.ForeColor = System.Drawing.Color.Black;
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(485, 619);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.ShowFocusRect = false;
            this.buttonCancel.Size = new System.Drawing.Size(90, 28);
            this.buttonCancel.TabIndex = 27;
            this.buttonCancel.TabStop = false;
            this.buttonCancel.Text = "CANCEL";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonCancel.MouseEnter += new System.EventHandler(this.buttonCancel_MouseEnter);
            this.buttonCancel.MouseLeave += new System.EventHandler(this.buttonCancel_MouseLeave);
            // 
            // buttonNext
            // 
            this.buttonNext.AutoSize = true;
            this.buttonNext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.buttonNext.BackgroundImage = global::WelsaTec.Properties.Resources.button_update_normal;
            this.buttonNext.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.buttonNext.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonNext.EnabledSet = true;
            this.buttonNext.FlatAppearance.BorderSize = 0;
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.buttonNext.ForeColor = System.Drawing.Color.White;
            this.buttonNext.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonNext.Location = new System.Drawing.Point(598, 619);
            this.buttonNext.Margin = new System.Windows.Forms.Padding(0);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.ShowFocusRect = false;
            this.buttonNext.Size = new System.Drawing.Size(90, 28);
            this.buttonNext.TabIndex = 28;
            this.buttonNext.TabStop = false;
            this.buttonNext.Text = "NEXT";
            this.buttonNext.UseVisualStyleBackColor = false;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            this.buttonNext.MouseEnter += new System.EventHandler(this.buttonNext_MouseEnter);
            this.buttonNext.MouseLeave += new System.EventHandler(this.buttonNext_MouseLeave);
            // 
            // labelConnectAnotherSpeaker
            // 
            this.labelConnectAnotherSpeaker.BackColor = System.Drawing.Color.Transparent;
            this.labelConnectAnotherSpeaker.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.labelConnectAnotherSpeaker.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelConnectAnotherSpeaker.Location = new System.Drawing.Point(298, 134);
            this.labelConnectAnotherSpeaker.Name = "labelConnectAnotherSpeaker";
            this.labelConnectAnotherSpeaker.Size = new System.Drawing.Size(348, 57);
            this.labelConnectAnotherSpeaker.TabIndex = 60;
            this.labelConnectAnotherSpeaker.Text = "Power on your device.";
            this.labelConnectAnotherSpeaker.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Form_Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::WelsaTec.Properties.Resources.JolinT3_Steps1;
            this.ClientSize = new System.Drawing.Size(730, 676);
            this.Controls.Add(this.labelConnectAnotherSpeaker);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelDevicePowerOn);
            this.Controls.Add(this.labelConnectUSB);
            this.Controls.Add(this.labelPromptMessage);
            this.Controls.Add(this.labelUpdatefw);
            this.Controls.Add(this.labelUpdateprogress);
            this.Controls.Add(this.progressBarupdate);
            this.Controls.Add(this.label_cur_ver);
            this.Controls.Add(this.label_target_ver);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Update";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Form_Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Update_FormClosing);
            this.Load += new System.EventHandler(this.Form_Update_Load);
            this.Shown += new System.EventHandler(this.Form_Update_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form_Update_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form_Update_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CustomerFirmwareUpdater.MyButton buttonNext;
        private CustomerFirmwareUpdater.MyButton buttonCancel;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label labelUpdatefw;
        private System.Windows.Forms.Label labelUpdateprogress;
        private System.Windows.Forms.Label label_target_ver;
        private System.Windows.Forms.Label label_cur_ver;
        private System.Windows.Forms.Label labelPromptMessage;
        private CustomProgressBar.CustomProgressBar progressBarupdate;
        private System.Windows.Forms.Label labelDevicePowerOn;
        private System.Windows.Forms.Label labelConnectUSB;
        private System.ComponentModel.BackgroundWorker backgroundWorker_search_ble;
        private System.Windows.Forms.Timer timer_Power;
        private System.ComponentModel.BackgroundWorker backgroundWorker_connect_ble;
        private System.ComponentModel.BackgroundWorker backgroundWorker_ble_update;
        private System.ComponentModel.BackgroundWorker backgroundWorker_transfer_timeout;
        private System.Windows.Forms.Label labelConnectAnotherSpeaker;
    }
}
