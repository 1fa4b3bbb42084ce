/*
 * Shows the borderless, draggable start page of a firmware updater and decides which page follows
 * it. On load it checks the Windows version and then the Bluetooth LE state, and either of these
 * checks can replace the guide text with a red requirement message and disable Next. Next stops
 * several Windows services on a background worker, then sets Common.NextPage to FormUpdater and
 * closes the form. Any other way of closing leaves NextPage at Close. The link in labelNote2 opens
 * the Bluetooth settings applet, and a second worker waits for the applet to exit so the form can
 * check Bluetooth again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CustomerFirmwareUpdater;
using MelriZa;
using WelsaTec.Localization;
using WelsaTec.Properties;

namespace WelsaTec
{
  public class Form_Guide : Form
  {
    /// <summary>
    /// Cursor position in client coordinates saved on MouseDown, used by MouseMove to drag the
    /// form, which has no title bar.
    /// </summary>
    private Point lastPoint;
    /// <summary>
    /// Settings applet process started by the link; the second worker polls it, and its completion
    /// handler disposes it and clears it to null.
    /// </summary>
    private Process mBLESetting;
    /// <summary>
    /// True only while labelNote2 shows a Bluetooth prompt; link clicks are ignored otherwise.
    /// </summary>
    private bool isBlePrompt = false;
    private System.ComponentModel.IContainer components = null;
    private Label labelHeader;
    private Label labelNote1;
    private UILinkLabel labelNote2;
    private Label labelPleaseNote;
    private Label labelWelcomeMSG1;
    private System.ComponentModel.BackgroundWorker backgroundWorker_close_synapse;
    private MyButton buttonCancel;
    private MyButton buttonNext;
    private System.ComponentModel.BackgroundWorker backgroundWorker_open_bt_setting;

    public Form_Guide()
    {
      this.InitializeComponent();
    }

    private void Form_Guide_Load(object sender, EventArgs e)
    {
      this.DoubleBuffered = true;
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.DoubleBuffer, true);
      this.labelHeader.Text = this.Text = string.Format(ResourceStr.Title, Common.updateInfo.product_name.ToUpper());
      this.labelHeader.ForeColor = Common.greendarktheme;
      if (Common.fordummy)
        this.labelHeader.Text += "(DUMMY)";
      this.BackgroundImage = Resources.JolinT3_Start;
      this.buttonCancel.Text = ResourceStr.cancel;
      this.buttonNext.Text = ResourceStr.next;
      this.ForeColor = Color.WhiteSmoke;
      this.buttonCancel.ForeColor = Common.btnfontcolor;
      this.buttonNext.ForeColor = Common.btnfontcolor;
      // Default guide texts are set before the checks below, which may overwrite them.
      this.labelWelcomeMSG1.Text = ResourceStr.guidemessage;
      this.labelPleaseNote.Text = ResourceStr.welcomenote;
      this.labelNote1.Text = ResourceStr.laptoppower;
      this.labelNote2.Text = ResourceStr.shutdownrazerapps;
      // The Bluetooth check runs only when the version check passes, so the version message is
      // never replaced by a Bluetooth one.
      if (this.IsWin8OrLater())
        this.IsBLEReady();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      this.buttonCancel.BackgroundImage = Resources.button_cancel_clicked;
      Common.NextPage = PageIndex.Close;
      this.Close();
    }

    private void buttonCancel_MouseEnter(object sender, EventArgs e)
    {
      this.buttonCancel.BackgroundImage = Resources.button_cancel_hover;
    }

    private void buttonCancel_MouseLeave(object sender, EventArgs e)
    {
      this.buttonCancel.BackgroundImage = Resources.button_cancel_normal;
    }

    private void Form_Guide_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;
      // The form moves by the cursor's offset from the press point. Pressed at (100,10) and moved
      // to (110,12), the form shifts 10 right and 2 down, which puts the press point back under
      // the cursor.
      this.Left += e.X - this.lastPoint.X;
      this.Top += e.Y - this.lastPoint.Y;
    }

    private void Form_Guide_MouseDown(object sender, MouseEventArgs e)
    {
      Trace.WriteLine(string.Format("MouseDown at: {0},{1}.", e.X, e.Y));
      this.lastPoint = new Point(e.X, e.Y);
    }

    private void Form_Guide_Shown(object sender, EventArgs e)
    {
      // Defaults to Close so that only the Next worker's completion leads to the updater page.
      Common.NextPage = PageIndex.Close;
      // The form's width relative to the designed 730 px (1.5 at 1095 px) scales the logo's
      // reserved width. The header font then shrinks 1 pt at a time until the header fits beside
      // the logo with a 50 px margin.
      float nScale = this.Width / 730f;
      while (this.labelHeader.Width > this.Width - Common.logowidth * nScale - 50f)
        this.labelHeader.Font = new Font(this.labelHeader.Font.FontFamily, this.labelHeader.Font.Size - 1f);
      // Next sits 40 px from the right edge and hspacebtnbottom above the bottom edge; Cancel sits
      // to its left, wspacebutton apart.
      this.buttonNext.Location = new Point(this.Size.Width - this.buttonNext.Width - 40, this.Size.Height - this.buttonNext.Height - Common.hspacebtnbottom);
      this.buttonCancel.Location = new Point(this.buttonNext.Location.X - Common.wspacebutton - this.buttonCancel.Width, this.buttonNext.Location.Y);
    }

    private void buttonNext_Click(object sender, EventArgs e)
    {
      this.buttonNext.BackgroundImage = Resources.button_update_click;
      // Calling RunWorkerAsync on a busy BackgroundWorker throws InvalidOperationException, so
      // repeated clicks are ignored.
      if (this.backgroundWorker_close_synapse.IsBusy)
        return;
      this.backgroundWorker_close_synapse.RunWorkerAsync();
    }

    private void buttonNext_MouseDown(object sender, MouseEventArgs e)
    {
      this.buttonNext.BackgroundImage = Resources.button_update_normal;
    }

    private void buttonNext_MouseEnter(object sender, EventArgs e)
    {
      this.buttonNext.BackgroundImage = Resources.button_update_hover;
    }

    private void buttonNext_MouseLeave(object sender, EventArgs e)
    {
      this.buttonNext.BackgroundImage = Resources.button_update_normal;
    }

    private void backgroundWorker_close_synapse_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // Runs on a pool thread and touches no controls; it stops five services by name, one after
      // another.
      ServiceInterface serviceInterface = new ServiceInterface();
      serviceInterface.StopSvc("RzActionSvc");
      serviceInterface.StopSvc("Ixtelin Chroma SDK Server");
      serviceInterface.StopSvc("Ixtelin Chroma SDK Service");
      serviceInterface.StopSvc("Ixtelin Game Manager Service");
      serviceInterface.StopSvc("Ixtelin Synapse Service");
    }

    private void backgroundWorker_close_synapse_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      // Runs on the UI thread after DoWork ends; the caller reads NextPage after the form closes.
      Common.NextPage = PageIndex.FormUpdater;
      this.Close();
    }

    private bool IsWin8OrLater()
    {
      Version osVersion = Environment.OSVersion.Version;
      Version version = new Version("6.2");
      // Version compares component by component: 6.1 is below 6.2, while 10.0 is not.
      if (osVersion < version)
      {
        this.labelPleaseNote.Text = string.Empty;
        this.labelWelcomeMSG1.Text = ResourceStr.checkandupdateprompt;
        this.labelNote1.Text = ResourceStr.systemrequires;
        this.labelNote1.ForeColor = Color.Red;
        this.labelNote2.Text = string.Empty;
        this.buttonNext.Enabled = false;
        this.buttonNext.BackgroundImage = Resources.button_update_disabled;
        return false;
      }
      return true;
    }

    private bool IsBLEReady()
    {
      ServiceInterface serviceInterface = new ServiceInterface();
      bool havebt = false;
      bool bton = false;
      bool not_support = true;
      // The flags are passed by ref; unless haveBT sets not_support to false, the first branch
      // below is taken.
      serviceInterface.haveBT(ref havebt, ref bton, ref not_support);
      if (!havebt || not_support)
      {
        this.labelPleaseNote.Text = string.Empty;
        this.labelWelcomeMSG1.Text = ResourceStr.checkandupdateprompt;
        this.labelNote1.Text = ResourceStr.donotdetectble4;
        this.labelNote1.ForeColor = Color.Red;
        this.labelNote2.LinkBehavior = LinkBehavior.SystemDefault;
        this.labelNote2.Text = ResourceStr.pleaseusepcwithble;
        // Turns labelNote2 into a live link that opens the settings applet.
        this.isBlePrompt = true;
        this.buttonNext.Enabled = false;
        this.buttonNext.BackgroundImage = Resources.button_update_disabled;
        return false;
      }
      if (!bton)
      {
        this.labelPleaseNote.Text = string.Empty;
        this.labelWelcomeMSG1.Text = ResourceStr.checkandupdateprompt;
        this.labelNote1.Text = ResourceStr.pcmusthaveble;
        this.labelNote1.ForeColor = Color.Red;
        this.labelNote2.Text = ResourceStr.enableble;
        // Only the localized settings phrase inside the enable message becomes clickable.
        int linkstart = ResourceStr.enableble.IndexOf(ResourceStr.windowssetting);
        this.labelNote2.LinkArea = new LinkArea(linkstart, ResourceStr.windowssetting.Length);
        this.labelNote2.ForeColor = Color.White;
        this.isBlePrompt = true;
        this.buttonNext.Enabled = false;
        this.buttonNext.BackgroundImage = Resources.button_update_disabled;
        return false;
      }
      // Ready state: restores the default texts, ends the prompt and re-enables Next. A recheck
      // after the applet closes reaches this branch.
      this.labelWelcomeMSG1.Text = ResourceStr.guidemessage;
      this.labelPleaseNote.Text = ResourceStr.welcomenote;
      this.labelNote1.Text = ResourceStr.laptoppower;
      this.labelNote1.ForeColor = Color.White;
      this.labelNote2.LinkBehavior = LinkBehavior.NeverUnderline;
      this.labelNote2.Text = ResourceStr.shutdownrazerapps;
      this.isBlePrompt = false;
      this.buttonNext.Enabled = true;
      this.buttonNext.BackgroundImage = Resources.button_update_normal;
      return true;
    }

    private void labelNote2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (!this.isBlePrompt)
        return;
      // Keeps a second applet from opening while the worker still waits on the first.
      if (this.backgroundWorker_open_bt_setting.IsBusy)
        return;
      // Process.Start can return null when no new process is started; the wait loop treats null as
      // already exited.
      this.mBLESetting = Process.Start("bthprops.cpl");
      this.backgroundWorker_open_bt_setting.RunWorkerAsync();
    }

    private void backgroundWorker_open_bt_setting_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // Spins until the applet exits, then pauses 2 s before completing.
      do
        ;
      while (this.mBLESetting != null && !this.mBLESetting.HasExited);
      Thread.Sleep(2000);
    }

    private void backgroundWorker_open_bt_setting_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      // Runs on the UI thread: releases the process handle, then rechecks up to 1000/100 = 10
      // times, 100 ms apart (about 1 s), and stops at the first ready result.
      this.mBLESetting?.Dispose();
      this.mBLESetting = null;
      int interval = 100;
      int tries = 1000 / interval;
      for (int i = 0; i < tries; ++i)
      {
        if (this.IsBLEReady())
          break;
        Thread.Sleep(interval);
      }
      Thread.Sleep(100);
    }

    protected override void Dispose(bool disposing)
    {
      // components holds designer-created components; the base call disposes the controls.
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout for a 730×676 client area, the width that Shown scales against. It also
    /// wires all event handlers; the placeholder texts are replaced in Load.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Guide));
      this.labelHeader = new Label();
      this.labelNote1 = new Label();
      this.labelNote2 = new UILinkLabel();
      this.labelPleaseNote = new Label();
      this.labelWelcomeMSG1 = new Label();
      this.backgroundWorker_close_synapse = new System.ComponentModel.BackgroundWorker();
      this.buttonCancel = new MyButton();
      this.buttonNext = new MyButton();
      this.backgroundWorker_open_bt_setting = new System.ComponentModel.BackgroundWorker();
      this.SuspendLayout();
      this.labelHeader.AutoSize = true;
      this.labelHeader.BackColor = Color.Transparent;
      this.labelHeader.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.labelHeader.ImeMode = ImeMode.NoControl;
      this.labelHeader.Location = new Point(35, 30);
      this.labelHeader.Name = "labelHeader";
      this.labelHeader.Size = new Size(356, 24);
      this.labelHeader.TabIndex = 49;
      this.labelHeader.Text = "IXTELIN TURRET FIRMWARE UPDATER";
      this.labelNote1.BackColor = Color.Transparent;
      this.labelNote1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.labelNote1.ImeMode = ImeMode.NoControl;
      this.labelNote1.Location = new Point(27, 506);
      this.labelNote1.Name = "labelNote1";
      this.labelNote1.Size = new Size(651, 18);
      this.labelNote1.TabIndex = 59;
      this.labelNote1.Text = "label1";
      this.labelNote2.ActiveLinkColor = Color.White;
      this.labelNote2.BackColor = Color.Transparent;
      this.labelNote2.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.labelNote2.ForeColor = Color.White;
      this.labelNote2.ImeMode = ImeMode.NoControl;
      this.labelNote2.LinkBehavior = LinkBehavior.AlwaysUnderline;
      this.labelNote2.LinkColor = Color.White;
      this.labelNote2.Location = new Point(27, 539);
      this.labelNote2.Name = "labelNote2";
      this.labelNote2.ShowFocusRect = false;
      this.labelNote2.Size = new Size(651, 18);
      this.labelNote2.TabIndex = 58;
      this.labelNote2.TabStop = true;
      this.labelNote2.Text = "label1";
      this.labelNote2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.labelNote2_LinkClicked);
      this.labelPleaseNote.BackColor = Color.Transparent;
      this.labelPleaseNote.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.labelPleaseNote.ImeMode = ImeMode.NoControl;
      this.labelPleaseNote.Location = new Point(27, 472);
      this.labelPleaseNote.Name = "labelPleaseNote";
      this.labelPleaseNote.Size = new Size(678, 18);
      this.labelPleaseNote.TabIndex = 57;
      this.labelPleaseNote.Text = "label1";
      this.labelWelcomeMSG1.BackColor = Color.Transparent;
      this.labelWelcomeMSG1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.labelWelcomeMSG1.ImeMode = ImeMode.NoControl;
      this.labelWelcomeMSG1.Location = new Point(27, 427);
      this.labelWelcomeMSG1.Name = "labelWelcomeMSG1";
      this.labelWelcomeMSG1.Size = new Size(681, 20);
      this.labelWelcomeMSG1.TabIndex = 56;
      this.labelWelcomeMSG1.Text = "label1";
      this.backgroundWorker_close_synapse.WorkerSupportsCancellation = true;
      this.backgroundWorker_close_synapse.DoWork += new  System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_close_synapse_DoWork);
      this.backgroundWorker_close_synapse.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_close_synapse_RunWorkerCompleted);
      this.buttonCancel.AutoSize = true;
      this.buttonCancel.BackColor = Color.FromArgb(34, 34, 34);
      this.buttonCancel.BackgroundImage = Resources.button_cancel_normal;
      this.buttonCancel.BackgroundImageLayout = ImageLayout.Stretch;
      this.buttonCancel.Cursor = Cursors.Default;
      this.buttonCancel.EnabledSet = true;
      this.buttonCancel.FlatAppearance.BorderSize = 0;
      this.buttonCancel.FlatStyle = FlatStyle.Flat;
      this.buttonCancel.Font = new Font("Microsoft Sans Serif", 11.25f);
      this.buttonCancel.ForeColor = Color.Black;
      this.buttonCancel.ImeMode = ImeMode.NoControl;
      this.buttonCancel.Location = new Point(475, 602);
      this.buttonCancel.Margin = new Padding(0);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.ShowFocusRect = false;
      this.buttonCancel.Size = new Size(90, 28);
      this.buttonCancel.TabIndex = 60;
      this.buttonCancel.TabStop = false;
      this.buttonCancel.Text = "CANCEL";
      this.buttonCancel.UseVisualStyleBackColor = false;
      this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
      this.buttonCancel.MouseEnter += new EventHandler(this.buttonCancel_MouseEnter);
      this.buttonCancel.MouseLeave += new EventHandler(this.buttonCancel_MouseLeave);
      this.buttonNext.AutoSize = true;
      this.buttonNext.BackColor = Color.FromArgb(34, 34, 34);
      this.buttonNext.BackgroundImage = Resources.button_update_normal;
      this.buttonNext.BackgroundImageLayout = ImageLayout.Stretch;
      this.buttonNext.Cursor = Cursors.Default;
      this.buttonNext.EnabledSet = true;
      this.buttonNext.FlatAppearance.BorderSize = 0;
      this.buttonNext.FlatStyle = FlatStyle.Flat;
      this.buttonNext.Font = new Font("Microsoft Sans Serif", 11.25f);
      this.buttonNext.ForeColor = Color.White;
      this.buttonNext.ImeMode = ImeMode.NoControl;
      this.buttonNext.Location = new Point(588, 602);
      this.buttonNext.Margin = new Padding(0);
      this.buttonNext.Name = "buttonNext";
      this.buttonNext.ShowFocusRect = false;
      this.buttonNext.Size = new Size(90, 28);
      this.buttonNext.TabIndex = 61;
      this.buttonNext.TabStop = false;
      this.buttonNext.Text = "NEXT";
      this.buttonNext.UseVisualStyleBackColor = false;
      this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
      this.buttonNext.MouseDown += new MouseEventHandler(this.buttonNext_MouseDown);
      this.buttonNext.MouseEnter += new EventHandler(this.buttonNext_MouseEnter);
      this.buttonNext.MouseLeave += new EventHandler(this.buttonNext_MouseLeave);
      this.backgroundWorker_open_bt_setting.WorkerSupportsCancellation = true;
      this.backgroundWorker_open_bt_setting.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_open_bt_setting_DoWork);
      this.backgroundWorker_open_bt_setting.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_open_bt_setting_RunWorkerCompleted);
      this.AutoScaleDimensions = new SizeF(96f, 96f);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = Color.FromArgb(34, 34, 34);
      this.BackgroundImage = Resources.JolinT3_Start;
      this.ClientSize = new Size(730, 676);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonNext);
      this.Controls.Add(this.labelNote1);
      this.Controls.Add(this.labelNote2);
      this.Controls.Add(this.labelPleaseNote);
      this.Controls.Add(this.labelWelcomeMSG1);
      this.Controls.Add(this.labelHeader);
      this.ForeColor = Color.Transparent;
      this.FormBorderStyle = FormBorderStyle.None;
      this.Icon = (Icon) resources.GetObject("$this.Icon");
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form_Guide";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Form1";
      this.TopMost = true;
      this.Load += new EventHandler(this.Form_Guide_Load);
      this.Shown += new EventHandler(this.Form_Guide_Shown);
      this.MouseDown += new MouseEventHandler(this.Form_Guide_MouseDown);
      this.MouseMove += new MouseEventHandler(this.Form_Guide_MouseMove);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
