/*
 * Polls a device over serial and shows its state, protocol, LED, button, health, volume, phone and
 * caller ID values, and can send a volume setting. Load queues the first poll on the thread pool.
 * Each poll opens a new BesSession and passes Completed as its callback. A non-null result is
 * posted to the UI thread, where every group of controls is refreshed and the one-shot timer is
 * rearmed. When that timer elapses, the next poll is queued, so polls run one after another rather
 * than side by side. When the form closes, _closing is set and the timer disposed while holding
 * the lock on _timer; the worker threads take that same lock before starting the timer or posting
 * to the form.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Security.Permissions;
using VELVIRIO.BES;
using Serial.Common;



namespace VELVIRIO.VELVIRIOApp
{
    public class StatusForm : Form
    {
        /// <summary>
        /// Normal gap in milliseconds between the end of one poll and the start of the next.
        /// </summary>
        const int TIMER_INTERVAL = 500;
        /// <summary>
        /// Slower gap in milliseconds once failures pass FAILURE_THRESHOLD.
        /// </summary>
        const int TIMER_LONG_INTERVAL = 5000;
        /// <summary>
        /// The failure count must be greater than this value, not equal to it. With a count of 5
        /// the gap stays at 500 ms; from a count of 6 onward StartNextStatusTimer uses 5000 ms.
        /// </summary>
        const int FAILURE_THRESHOLD = 5;

        /// <summary>
        /// Handed to every new BesSession. Each poll, and each volume write, opens its own session
        /// instead of keeping one open.
        /// </summary>
        readonly SerialConfiguration _serialConfiguration;
        /// <summary>
        /// One-shot timer that is rearmed after each poll. It is also the lock object that makes
        /// closing mutually exclusive with starting the timer and with posting to the form.
        /// </summary>
        readonly System.Timers.Timer _timer;
        /// <summary>
        /// Written by the Set click on the UI thread and read later by the SetVolume worker on a
        /// pool thread.
        /// </summary>
        int _storedVolume;
        /// <summary>
        /// Raised by the Set click and cleared by the next UI update, which then sends the volume
        /// instead of rearming the timer.
        /// </summary>
        bool _setVolume;
        /// <summary>
        /// Counts failures in a row as reported through Completed; any success resets it to zero.
        /// </summary>
        int _consecFailCount;
        private IContainer components = null;

        /// <summary>
        /// Declared volatile because pool threads and timer threads read it outside the lock, while
        /// the UI thread sets it during closing.
        /// </summary>
        volatile bool _closing = false;

        /// <summary>
        /// InitializeComponent never assigns components, so it stays null and only the base
        /// disposal runs here. The timer is disposed in StatusForm_FormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. Almost every radio button and check box has AutoCheck set to false, so
        /// user clicks do not change them and only the status code sets them. The Volume group
        /// starts hidden, its spinner is limited to 0..15, and both progress bars run from 0 to 5.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonProtocolGmlan29 = new System.Windows.Forms.RadioButton();
            this.radioButtonProtocolGmlan11 = new System.Windows.Forms.RadioButton();
            this.radioButtonProtocolClass2 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonStateOnhold = new System.Windows.Forms.RadioButton();
            this.radioButtonStateRedial = new System.Windows.Forms.RadioButton();
            this.radioButtonStateVolume = new System.Windows.Forms.RadioButton();
            this.radioButtonStateMuted = new System.Windows.Forms.RadioButton();
            this.radioButtonStateStandBy = new System.Windows.Forms.RadioButton();
            this.radioButtonStateSleep = new System.Windows.Forms.RadioButton();
            this.radioButtonStateLinked = new System.Windows.Forms.RadioButton();
            this.radioButtonStateLinking = new System.Windows.Forms.RadioButton();
            this.radioButtonStatePairing = new System.Windows.Forms.RadioButton();
            this.radioButtonStateCallActive = new System.Windows.Forms.RadioButton();
            this.radioButtonStateRinging = new System.Windows.Forms.RadioButton();
            this.radioButtonStateVoice = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButtonPressRed = new System.Windows.Forms.RadioButton();
            this.radioButtonPressBlue = new System.Windows.Forms.RadioButton();
            this.radioButtonPressWhite = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButtonLedRed = new System.Windows.Forms.RadioButton();
            this.radioButtonLedGreen = new System.Windows.Forms.RadioButton();
            this.radioButtonLedOff = new System.Windows.Forms.RadioButton();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.labelVolumeCurrent = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonSetVolume = new System.Windows.Forms.Button();
            this.numericUpDownVolume = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.labelHealthTemperature = new System.Windows.Forms.Label();
            this.labelHealthVoltage = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBoxPhoneInfo = new System.Windows.Forms.GroupBox();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.labelCallerId = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxCallStatusCallSetup = new System.Windows.Forms.CheckBox();
            this.checkBoxCallStatusConnected = new System.Windows.Forms.CheckBox();
            this.checkBoxCallStatusOnHold = new System.Windows.Forms.CheckBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.progressBarSignalStrength = new System.Windows.Forms.ProgressBar();
            this.labelSignalRoamNetwork = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxSignalHasService = new System.Windows.Forms.CheckBox();
            this.checkBoxSignalRoaming = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.progressBarBatteryCharge = new System.Windows.Forms.ProgressBar();
            this.checkBoxPowerBatteryWarn = new System.Windows.Forms.CheckBox();
            this.checkBoxPowerChangerConn = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVolume)).BeginInit();
            this.groupBox11.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBoxPhoneInfo.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonProtocolGmlan29);
            this.groupBox1.Controls.Add(this.radioButtonProtocolGmlan11);
            this.groupBox1.Controls.Add(this.radioButtonProtocolClass2);
            this.groupBox1.Location = new System.Drawing.Point(391, 19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(98, 94);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Protocol";
            // 
            // radioButtonProtocolGmlan29
            // 
            this.radioButtonProtocolGmlan29.AutoCheck = false;
            this.radioButtonProtocolGmlan29.AutoSize = true;
            this.radioButtonProtocolGmlan29.Location = new System.Drawing.Point(6, 65);
            this.radioButtonProtocolGmlan29.Name = "radioButtonProtocolGmlan29";
            this.radioButtonProtocolGmlan29.Size = new System.Drawing.Size(78, 17);
            this.radioButtonProtocolGmlan29.TabIndex = 2;
            this.radioButtonProtocolGmlan29.TabStop = true;
            this.radioButtonProtocolGmlan29.Text = "GMLAN-29";
            this.radioButtonProtocolGmlan29.UseVisualStyleBackColor = true;
            // 
            // radioButtonProtocolGmlan11
            // 
            this.radioButtonProtocolGmlan11.AutoCheck = false;
            this.radioButtonProtocolGmlan11.AutoSize = true;
            this.radioButtonProtocolGmlan11.Location = new System.Drawing.Point(6, 42);
            this.radioButtonProtocolGmlan11.Name = "radioButtonProtocolGmlan11";
            this.radioButtonProtocolGmlan11.Size = new System.Drawing.Size(78, 17);
            this.radioButtonProtocolGmlan11.TabIndex = 1;
            this.radioButtonProtocolGmlan11.TabStop = true;
            this.radioButtonProtocolGmlan11.Text = "GMLAN-11";
            this.radioButtonProtocolGmlan11.UseVisualStyleBackColor = true;
            // 
            // radioButtonProtocolClass2
            // 
            this.radioButtonProtocolClass2.AutoCheck = false;
            this.radioButtonProtocolClass2.AutoSize = true;
            this.radioButtonProtocolClass2.Location = new System.Drawing.Point(6, 19);
            this.radioButtonProtocolClass2.Name = "radioButtonProtocolClass2";
            this.radioButtonProtocolClass2.Size = new System.Drawing.Size(56, 17);
            this.radioButtonProtocolClass2.TabIndex = 0;
            this.radioButtonProtocolClass2.TabStop = true;
            this.radioButtonProtocolClass2.Text = "Class2";
            this.radioButtonProtocolClass2.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonStateOnhold);
            this.groupBox2.Controls.Add(this.radioButtonStateRedial);
            this.groupBox2.Controls.Add(this.radioButtonStateVolume);
            this.groupBox2.Controls.Add(this.radioButtonStateMuted);
            this.groupBox2.Controls.Add(this.radioButtonStateStandBy);
            this.groupBox2.Controls.Add(this.radioButtonStateSleep);
            this.groupBox2.Controls.Add(this.radioButtonStateLinked);
            this.groupBox2.Controls.Add(this.radioButtonStateLinking);
            this.groupBox2.Controls.Add(this.radioButtonStatePairing);
            this.groupBox2.Controls.Add(this.radioButtonStateCallActive);
            this.groupBox2.Controls.Add(this.radioButtonStateRinging);
            this.groupBox2.Controls.Add(this.radioButtonStateVoice);
            this.groupBox2.Location = new System.Drawing.Point(6, 19);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(377, 94);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "State";
            // 
            // radioButtonStateOnhold
            // 
            this.radioButtonStateOnhold.AutoCheck = false;
            this.radioButtonStateOnhold.AutoSize = true;
            this.radioButtonStateOnhold.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.radioButtonStateOnhold.Location = new System.Drawing.Point(292, 65);
            this.radioButtonStateOnhold.Name = "radioButtonStateOnhold";
            this.radioButtonStateOnhold.Size = new System.Drawing.Size(64, 17);
            this.radioButtonStateOnhold.TabIndex = 11;
            this.radioButtonStateOnhold.TabStop = true;
            this.radioButtonStateOnhold.Text = "On Hold";
            this.radioButtonStateOnhold.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateRedial
            // 
            this.radioButtonStateRedial.AutoCheck = false;
            this.radioButtonStateRedial.AutoSize = true;
            this.radioButtonStateRedial.Location = new System.Drawing.Point(292, 42);
            this.radioButtonStateRedial.Name = "radioButtonStateRedial";
            this.radioButtonStateRedial.Size = new System.Drawing.Size(55, 17);
            this.radioButtonStateRedial.TabIndex = 10;
            this.radioButtonStateRedial.TabStop = true;
            this.radioButtonStateRedial.Text = "Redial";
            this.radioButtonStateRedial.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateVolume
            // 
            this.radioButtonStateVolume.AutoCheck = false;
            this.radioButtonStateVolume.AutoSize = true;
            this.radioButtonStateVolume.Location = new System.Drawing.Point(292, 19);
            this.radioButtonStateVolume.Name = "radioButtonStateVolume";
            this.radioButtonStateVolume.Size = new System.Drawing.Size(60, 17);
            this.radioButtonStateVolume.TabIndex = 9;
            this.radioButtonStateVolume.TabStop = true;
            this.radioButtonStateVolume.Text = "Volume";
            this.radioButtonStateVolume.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateMuted
            // 
            this.radioButtonStateMuted.AutoCheck = false;
            this.radioButtonStateMuted.AutoSize = true;
            this.radioButtonStateMuted.Location = new System.Drawing.Point(197, 65);
            this.radioButtonStateMuted.Name = "radioButtonStateMuted";
            this.radioButtonStateMuted.Size = new System.Drawing.Size(55, 17);
            this.radioButtonStateMuted.TabIndex = 8;
            this.radioButtonStateMuted.TabStop = true;
            this.radioButtonStateMuted.Text = "Muted";
            this.radioButtonStateMuted.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateStandBy
            // 
            this.radioButtonStateStandBy.AutoCheck = false;
            this.radioButtonStateStandBy.AutoSize = true;
            this.radioButtonStateStandBy.Location = new System.Drawing.Point(197, 42);
            this.radioButtonStateStandBy.Name = "radioButtonStateStandBy";
            this.radioButtonStateStandBy.Size = new System.Drawing.Size(64, 17);
            this.radioButtonStateStandBy.TabIndex = 7;
            this.radioButtonStateStandBy.TabStop = true;
            this.radioButtonStateStandBy.Text = "Standby";
            this.radioButtonStateStandBy.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateSleep
            // 
            this.radioButtonStateSleep.AutoCheck = false;
            this.radioButtonStateSleep.AutoSize = true;
            this.radioButtonStateSleep.Location = new System.Drawing.Point(197, 19);
            this.radioButtonStateSleep.Name = "radioButtonStateSleep";
            this.radioButtonStateSleep.Size = new System.Drawing.Size(52, 17);
            this.radioButtonStateSleep.TabIndex = 6;
            this.radioButtonStateSleep.TabStop = true;
            this.radioButtonStateSleep.Text = "Sleep";
            this.radioButtonStateSleep.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateLinked
            // 
            this.radioButtonStateLinked.AutoCheck = false;
            this.radioButtonStateLinked.AutoSize = true;
            this.radioButtonStateLinked.Location = new System.Drawing.Point(6, 65);
            this.radioButtonStateLinked.Name = "radioButtonStateLinked";
            this.radioButtonStateLinked.Size = new System.Drawing.Size(57, 17);
            this.radioButtonStateLinked.TabIndex = 5;
            this.radioButtonStateLinked.TabStop = true;
            this.radioButtonStateLinked.Text = "Linked";
            this.radioButtonStateLinked.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateLinking
            // 
            this.radioButtonStateLinking.AutoCheck = false;
            this.radioButtonStateLinking.AutoSize = true;
            this.radioButtonStateLinking.Location = new System.Drawing.Point(6, 42);
            this.radioButtonStateLinking.Name = "radioButtonStateLinking";
            this.radioButtonStateLinking.Size = new System.Drawing.Size(59, 17);
            this.radioButtonStateLinking.TabIndex = 4;
            this.radioButtonStateLinking.TabStop = true;
            this.radioButtonStateLinking.Text = "Linking";
            this.radioButtonStateLinking.UseVisualStyleBackColor = true;
            // 
            // radioButtonStatePairing
            // 
            this.radioButtonStatePairing.AutoCheck = false;
            this.radioButtonStatePairing.AutoSize = true;
            this.radioButtonStatePairing.Location = new System.Drawing.Point(6, 19);
            this.radioButtonStatePairing.Name = "radioButtonStatePairing";
            this.radioButtonStatePairing.Size = new System.Drawing.Size(57, 17);
            this.radioButtonStatePairing.TabIndex = 3;
            this.radioButtonStatePairing.TabStop = true;
            this.radioButtonStatePairing.Text = "Pairing";
            this.radioButtonStatePairing.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateCallActive
            // 
            this.radioButtonStateCallActive.AutoCheck = false;
            this.radioButtonStateCallActive.AutoSize = true;
            this.radioButtonStateCallActive.Location = new System.Drawing.Point(102, 65);
            this.radioButtonStateCallActive.Name = "radioButtonStateCallActive";
            this.radioButtonStateCallActive.Size = new System.Drawing.Size(75, 17);
            this.radioButtonStateCallActive.TabIndex = 2;
            this.radioButtonStateCallActive.TabStop = true;
            this.radioButtonStateCallActive.Text = "Call Active";
            this.radioButtonStateCallActive.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateRinging
            // 
            this.radioButtonStateRinging.AutoCheck = false;
            this.radioButtonStateRinging.AutoSize = true;
            this.radioButtonStateRinging.Location = new System.Drawing.Point(102, 42);
            this.radioButtonStateRinging.Name = "radioButtonStateRinging";
            this.radioButtonStateRinging.Size = new System.Drawing.Size(61, 17);
            this.radioButtonStateRinging.TabIndex = 1;
            this.radioButtonStateRinging.TabStop = true;
            this.radioButtonStateRinging.Text = "Ringing";
            this.radioButtonStateRinging.UseVisualStyleBackColor = true;
            // 
            // radioButtonStateVoice
            // 
            this.radioButtonStateVoice.AutoCheck = false;
            this.radioButtonStateVoice.AutoSize = true;
            this.radioButtonStateVoice.Location = new System.Drawing.Point(102, 19);
            this.radioButtonStateVoice.Name = "radioButtonStateVoice";
            this.radioButtonStateVoice.Size = new System.Drawing.Size(73, 17);
            this.radioButtonStateVoice.TabIndex = 0;
            this.radioButtonStateVoice.TabStop = true;
            this.radioButtonStateVoice.Text = "Voice Dial";
            this.radioButtonStateVoice.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButtonPressRed);
            this.groupBox3.Controls.Add(this.radioButtonPressBlue);
            this.groupBox3.Controls.Add(this.radioButtonPressWhite);
            this.groupBox3.Location = new System.Drawing.Point(285, 125);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(98, 101);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Button Press";
            // 
            // radioButtonPressRed
            // 
            this.radioButtonPressRed.AutoCheck = false;
            this.radioButtonPressRed.AutoSize = true;
            this.radioButtonPressRed.Location = new System.Drawing.Point(6, 70);
            this.radioButtonPressRed.Name = "radioButtonPressRed";
            this.radioButtonPressRed.Size = new System.Drawing.Size(45, 17);
            this.radioButtonPressRed.TabIndex = 2;
            this.radioButtonPressRed.TabStop = true;
            this.radioButtonPressRed.Text = "Red";
            this.radioButtonPressRed.UseVisualStyleBackColor = true;
            // 
            // radioButtonPressBlue
            // 
            this.radioButtonPressBlue.AutoCheck = false;
            this.radioButtonPressBlue.AutoSize = true;
            this.radioButtonPressBlue.Location = new System.Drawing.Point(6, 47);
            this.radioButtonPressBlue.Name = "radioButtonPressBlue";
            this.radioButtonPressBlue.Size = new System.Drawing.Size(46, 17);
            this.radioButtonPressBlue.TabIndex = 1;
            this.radioButtonPressBlue.TabStop = true;
            this.radioButtonPressBlue.Text = "Blue";
            this.radioButtonPressBlue.UseVisualStyleBackColor = true;
            // 
            // radioButtonPressWhite
            // 
            this.radioButtonPressWhite.AutoCheck = false;
            this.radioButtonPressWhite.AutoSize = true;
            this.radioButtonPressWhite.Location = new System.Drawing.Point(6, 25);
            this.radioButtonPressWhite.Name = "radioButtonPressWhite";
            this.radioButtonPressWhite.Size = new System.Drawing.Size(53, 17);
            this.radioButtonPressWhite.TabIndex = 0;
            this.radioButtonPressWhite.TabStop = true;
            this.radioButtonPressWhite.Text = "White";
            this.radioButtonPressWhite.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButtonLedRed);
            this.groupBox4.Controls.Add(this.radioButtonLedGreen);
            this.groupBox4.Controls.Add(this.radioButtonLedOff);
            this.groupBox4.Location = new System.Drawing.Point(181, 125);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(98, 101);
            this.groupBox4.TabIndex = 2;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "LED Indicator";
            // 
            // radioButtonLedRed
            // 
            this.radioButtonLedRed.AutoCheck = false;
            this.radioButtonLedRed.AutoSize = true;
            this.radioButtonLedRed.Location = new System.Drawing.Point(6, 70);
            this.radioButtonLedRed.Name = "radioButtonLedRed";
            this.radioButtonLedRed.Size = new System.Drawing.Size(45, 17);
            this.radioButtonLedRed.TabIndex = 2;
            this.radioButtonLedRed.TabStop = true;
            this.radioButtonLedRed.Text = "Red";
            this.radioButtonLedRed.UseVisualStyleBackColor = true;
            // 
            // radioButtonLedGreen
            // 
            this.radioButtonLedGreen.AutoCheck = false;
            this.radioButtonLedGreen.AutoSize = true;
            this.radioButtonLedGreen.Location = new System.Drawing.Point(6, 47);
            this.radioButtonLedGreen.Name = "radioButtonLedGreen";
            this.radioButtonLedGreen.Size = new System.Drawing.Size(54, 17);
            this.radioButtonLedGreen.TabIndex = 1;
            this.radioButtonLedGreen.TabStop = true;
            this.radioButtonLedGreen.Text = "Green";
            this.radioButtonLedGreen.UseVisualStyleBackColor = true;
            // 
            // radioButtonLedOff
            // 
            this.radioButtonLedOff.AutoCheck = false;
            this.radioButtonLedOff.AutoSize = true;
            this.radioButtonLedOff.Location = new System.Drawing.Point(6, 25);
            this.radioButtonLedOff.Name = "radioButtonLedOff";
            this.radioButtonLedOff.Size = new System.Drawing.Size(39, 17);
            this.radioButtonLedOff.TabIndex = 0;
            this.radioButtonLedOff.TabStop = true;
            this.radioButtonLedOff.Text = "Off";
            this.radioButtonLedOff.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(423, 425);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(86, 23);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Exit";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.labelVolumeCurrent);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.buttonSetVolume);
            this.groupBox6.Controls.Add(this.numericUpDownVolume);
            this.groupBox6.Location = new System.Drawing.Point(391, 125);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(98, 101);
            this.groupBox6.TabIndex = 7;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Volume";
            this.groupBox6.Visible = false;
            // 
            // labelVolumeCurrent
            // 
            this.labelVolumeCurrent.AutoSize = true;
            this.labelVolumeCurrent.Location = new System.Drawing.Point(48, 27);
            this.labelVolumeCurrent.Name = "labelVolumeCurrent";
            this.labelVolumeCurrent.Size = new System.Drawing.Size(41, 13);
            this.labelVolumeCurrent.TabIndex = 3;
            this.labelVolumeCurrent.Text = "volume";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Current: ";
            // 
            // buttonSetVolume
            // 
            this.buttonSetVolume.Location = new System.Drawing.Point(48, 67);
            this.buttonSetVolume.Name = "buttonSetVolume";
            this.buttonSetVolume.Size = new System.Drawing.Size(36, 20);
            this.buttonSetVolume.TabIndex = 1;
            this.buttonSetVolume.Text = "Set";
            this.buttonSetVolume.UseVisualStyleBackColor = true;
            this.buttonSetVolume.Click += new System.EventHandler(this.buttonSetVolume_Click);
            // 
            // numericUpDownVolume
            // 
            this.numericUpDownVolume.Location = new System.Drawing.Point(6, 67);
            this.numericUpDownVolume.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.numericUpDownVolume.Name = "numericUpDownVolume";
            this.numericUpDownVolume.Size = new System.Drawing.Size(36, 20);
            this.numericUpDownVolume.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Battery:";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.groupBox5);
            this.groupBox11.Controls.Add(this.groupBox6);
            this.groupBox11.Controls.Add(this.groupBox3);
            this.groupBox11.Controls.Add(this.groupBox4);
            this.groupBox11.Controls.Add(this.groupBox2);
            this.groupBox11.Controls.Add(this.groupBox1);
            this.groupBox11.Location = new System.Drawing.Point(12, 12);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(495, 235);
            this.groupBox11.TabIndex = 8;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "BlueSTAR";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.labelHealthTemperature);
            this.groupBox5.Controls.Add(this.labelHealthVoltage);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Location = new System.Drawing.Point(6, 125);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(169, 101);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Health";
            // 
            // labelHealthTemperature
            // 
            this.labelHealthTemperature.AutoSize = true;
            this.labelHealthTemperature.Location = new System.Drawing.Point(55, 47);
            this.labelHealthTemperature.Name = "labelHealthTemperature";
            this.labelHealthTemperature.Size = new System.Drawing.Size(63, 13);
            this.labelHealthTemperature.TabIndex = 9;
            this.labelHealthTemperature.Text = "temperature";
            // 
            // labelHealthVoltage
            // 
            this.labelHealthVoltage.AutoSize = true;
            this.labelHealthVoltage.Location = new System.Drawing.Point(55, 25);
            this.labelHealthVoltage.Name = "labelHealthVoltage";
            this.labelHealthVoltage.Size = new System.Drawing.Size(43, 13);
            this.labelHealthVoltage.TabIndex = 5;
            this.labelHealthVoltage.Text = "Voltage";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 47);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(37, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "Temp:";
            // 
            // groupBoxPhoneInfo
            // 
            this.groupBoxPhoneInfo.Controls.Add(this.groupBox10);
            this.groupBoxPhoneInfo.Controls.Add(this.groupBox9);
            this.groupBoxPhoneInfo.Controls.Add(this.groupBox8);
            this.groupBoxPhoneInfo.Location = new System.Drawing.Point(12, 253);
            this.groupBoxPhoneInfo.Name = "groupBoxPhoneInfo";
            this.groupBoxPhoneInfo.Size = new System.Drawing.Size(495, 166);
            this.groupBoxPhoneInfo.TabIndex = 14;
            this.groupBoxPhoneInfo.TabStop = false;
            this.groupBoxPhoneInfo.Text = "Cell Phone";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.labelCallerId);
            this.groupBox10.Controls.Add(this.label2);
            this.groupBox10.Controls.Add(this.checkBoxCallStatusCallSetup);
            this.groupBox10.Controls.Add(this.checkBoxCallStatusConnected);
            this.groupBox10.Controls.Add(this.checkBoxCallStatusOnHold);
            this.groupBox10.Location = new System.Drawing.Point(330, 24);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(156, 124);
            this.groupBox10.TabIndex = 12;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Call Status";
            // 
            // labelCallerId
            // 
            this.labelCallerId.AutoSize = true;
            this.labelCallerId.Location = new System.Drawing.Point(58, 93);
            this.labelCallerId.Name = "labelCallerId";
            this.labelCallerId.Size = new System.Drawing.Size(24, 13);
            this.labelCallerId.TabIndex = 17;
            this.labelCallerId.Text = "n/a";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 93);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "CallerID:";
            // 
            // checkBoxCallStatusCallSetup
            // 
            this.checkBoxCallStatusCallSetup.AutoCheck = false;
            this.checkBoxCallStatusCallSetup.AutoSize = true;
            this.checkBoxCallStatusCallSetup.Location = new System.Drawing.Point(13, 25);
            this.checkBoxCallStatusCallSetup.Name = "checkBoxCallStatusCallSetup";
            this.checkBoxCallStatusCallSetup.Size = new System.Drawing.Size(89, 17);
            this.checkBoxCallStatusCallSetup.TabIndex = 15;
            this.checkBoxCallStatusCallSetup.Text = "Incoming Call";
            this.checkBoxCallStatusCallSetup.UseVisualStyleBackColor = true;
            // 
            // checkBoxCallStatusConnected
            // 
            this.checkBoxCallStatusConnected.AutoSize = true;
            this.checkBoxCallStatusConnected.Location = new System.Drawing.Point(13, 50);
            this.checkBoxCallStatusConnected.Name = "checkBoxCallStatusConnected";
            this.checkBoxCallStatusConnected.Size = new System.Drawing.Size(78, 17);
            this.checkBoxCallStatusConnected.TabIndex = 14;
            this.checkBoxCallStatusConnected.Text = "Connected";
            this.checkBoxCallStatusConnected.UseVisualStyleBackColor = true;
            // 
            // checkBoxCallStatusOnHold
            // 
            this.checkBoxCallStatusOnHold.AutoSize = true;
            this.checkBoxCallStatusOnHold.Location = new System.Drawing.Point(13, 73);
            this.checkBoxCallStatusOnHold.Name = "checkBoxCallStatusOnHold";
            this.checkBoxCallStatusOnHold.Size = new System.Drawing.Size(65, 17);
            this.checkBoxCallStatusOnHold.TabIndex = 11;
            this.checkBoxCallStatusOnHold.Text = "On Hold";
            this.checkBoxCallStatusOnHold.UseVisualStyleBackColor = true;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.progressBarSignalStrength);
            this.groupBox9.Controls.Add(this.labelSignalRoamNetwork);
            this.groupBox9.Controls.Add(this.label1);
            this.groupBox9.Controls.Add(this.checkBoxSignalHasService);
            this.groupBox9.Controls.Add(this.checkBoxSignalRoaming);
            this.groupBox9.Controls.Add(this.label15);
            this.groupBox9.Location = new System.Drawing.Point(168, 24);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(156, 124);
            this.groupBox9.TabIndex = 11;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Signal";
            // 
            // progressBarSignalStrength
            // 
            this.progressBarSignalStrength.Location = new System.Drawing.Point(98, 21);
            this.progressBarSignalStrength.Maximum = 5;
            this.progressBarSignalStrength.Name = "progressBarSignalStrength";
            this.progressBarSignalStrength.Size = new System.Drawing.Size(40, 13);
            this.progressBarSignalStrength.Step = 1;
            this.progressBarSignalStrength.TabIndex = 18;
            // 
            // labelSignalRoamNetwork
            // 
            this.labelSignalRoamNetwork.AutoSize = true;
            this.labelSignalRoamNetwork.Location = new System.Drawing.Point(66, 93);
            this.labelSignalRoamNetwork.Name = "labelSignalRoamNetwork";
            this.labelSignalRoamNetwork.Size = new System.Drawing.Size(24, 13);
            this.labelSignalRoamNetwork.TabIndex = 16;
            this.labelSignalRoamNetwork.Text = "n/a";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 93);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Network:";
            // 
            // checkBoxSignalHasService
            // 
            this.checkBoxSignalHasService.AutoCheck = false;
            this.checkBoxSignalHasService.AutoSize = true;
            this.checkBoxSignalHasService.Location = new System.Drawing.Point(13, 50);
            this.checkBoxSignalHasService.Name = "checkBoxSignalHasService";
            this.checkBoxSignalHasService.Size = new System.Drawing.Size(62, 17);
            this.checkBoxSignalHasService.TabIndex = 14;
            this.checkBoxSignalHasService.Text = "Service";
            this.checkBoxSignalHasService.UseVisualStyleBackColor = true;
            // 
            // checkBoxSignalRoaming
            // 
            this.checkBoxSignalRoaming.AutoCheck = false;
            this.checkBoxSignalRoaming.AutoSize = true;
            this.checkBoxSignalRoaming.Location = new System.Drawing.Point(13, 73);
            this.checkBoxSignalRoaming.Name = "checkBoxSignalRoaming";
            this.checkBoxSignalRoaming.Size = new System.Drawing.Size(54, 17);
            this.checkBoxSignalRoaming.TabIndex = 11;
            this.checkBoxSignalRoaming.Text = "Roam";
            this.checkBoxSignalRoaming.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(10, 21);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(82, 13);
            this.label15.TabIndex = 8;
            this.label15.Text = "Signal Strength:";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.progressBarBatteryCharge);
            this.groupBox8.Controls.Add(this.checkBoxPowerBatteryWarn);
            this.groupBox8.Controls.Add(this.checkBoxPowerChangerConn);
            this.groupBox8.Controls.Add(this.label9);
            this.groupBox8.Location = new System.Drawing.Point(6, 24);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(156, 124);
            this.groupBox8.TabIndex = 10;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Power";
            // 
            // progressBarBatteryCharge
            // 
            this.progressBarBatteryCharge.Location = new System.Drawing.Point(96, 21);
            this.progressBarBatteryCharge.Maximum = 5;
            this.progressBarBatteryCharge.Name = "progressBarBatteryCharge";
            this.progressBarBatteryCharge.Size = new System.Drawing.Size(40, 13);
            this.progressBarBatteryCharge.Step = 1;
            this.progressBarBatteryCharge.TabIndex = 17;
            // 
            // checkBoxPowerBatteryWarn
            // 
            this.checkBoxPowerBatteryWarn.AutoCheck = false;
            this.checkBoxPowerBatteryWarn.AutoSize = true;
            this.checkBoxPowerBatteryWarn.Location = new System.Drawing.Point(13, 50);
            this.checkBoxPowerBatteryWarn.Name = "checkBoxPowerBatteryWarn";
            this.checkBoxPowerBatteryWarn.Size = new System.Drawing.Size(102, 17);
            this.checkBoxPowerBatteryWarn.TabIndex = 12;
            this.checkBoxPowerBatteryWarn.Text = "Battery Warning";
            this.checkBoxPowerBatteryWarn.UseVisualStyleBackColor = true;
            // 
            // checkBoxPowerChangerConn
            // 
            this.checkBoxPowerChangerConn.AutoCheck = false;
            this.checkBoxPowerChangerConn.AutoSize = true;
            this.checkBoxPowerChangerConn.Location = new System.Drawing.Point(13, 73);
            this.checkBoxPowerChangerConn.Name = "checkBoxPowerChangerConn";
            this.checkBoxPowerChangerConn.Size = new System.Drawing.Size(118, 17);
            this.checkBoxPowerChangerConn.TabIndex = 11;
            this.checkBoxPowerChangerConn.Text = "Charger Connected";
            this.checkBoxPowerChangerConn.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(80, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "Battery Charge:";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 457);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(521, 22);
            this.statusStrip1.TabIndex = 17;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabelStatus
            // 
            this.toolStripStatusLabelStatus.Name = "toolStripStatusLabelStatus";
            this.toolStripStatusLabelStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // StatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(521, 479);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBoxPhoneInfo);
            this.Controls.Add(this.groupBox11);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "StatusForm";
            this.Text = "CoSTAR Programming Utility - Status";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StatusForm_FormClosing);
            this.Load += new System.EventHandler(this.StatusForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVolume)).EndInit();
            this.groupBox11.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBoxPhoneInfo.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButtonProtocolGmlan29;
        private System.Windows.Forms.RadioButton radioButtonProtocolGmlan11;
        private System.Windows.Forms.RadioButton radioButtonProtocolClass2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonStateCallActive;
        private System.Windows.Forms.RadioButton radioButtonStateRinging;
        private System.Windows.Forms.RadioButton radioButtonStateVoice;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioButtonPressRed;
        private System.Windows.Forms.RadioButton radioButtonPressBlue;
        private System.Windows.Forms.RadioButton radioButtonPressWhite;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButtonLedRed;
        private System.Windows.Forms.RadioButton radioButtonLedGreen;
        private System.Windows.Forms.RadioButton radioButtonLedOff;
        private System.Windows.Forms.RadioButton radioButtonStatePairing;
        private System.Windows.Forms.RadioButton radioButtonStateLinked;
        private System.Windows.Forms.RadioButton radioButtonStateLinking;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button buttonSetVolume;
        private System.Windows.Forms.NumericUpDown numericUpDownVolume;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.GroupBox groupBoxPhoneInfo;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.CheckBox checkBoxCallStatusCallSetup;
        private System.Windows.Forms.CheckBox checkBoxCallStatusConnected;
        private System.Windows.Forms.CheckBox checkBoxCallStatusOnHold;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.CheckBox checkBoxSignalHasService;
        private System.Windows.Forms.CheckBox checkBoxSignalRoaming;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.CheckBox checkBoxPowerBatteryWarn;
        private System.Windows.Forms.CheckBox checkBoxPowerChangerConn;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelCallerId;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelSignalRoamNetwork;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label labelHealthTemperature;
        private System.Windows.Forms.Label labelHealthVoltage;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton radioButtonStateMuted;
        private System.Windows.Forms.RadioButton radioButtonStateStandBy;
        private System.Windows.Forms.RadioButton radioButtonStateSleep;
        private System.Windows.Forms.ProgressBar progressBarBatteryCharge;
        private System.Windows.Forms.ProgressBar progressBarSignalStrength;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelStatus;
        private System.Windows.Forms.Label labelVolumeCurrent;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton radioButtonStateOnhold;
        private System.Windows.Forms.RadioButton radioButtonStateRedial;
        private System.Windows.Forms.RadioButton radioButtonStateVolume;
        #endregion

        #region Constructors

        /// <summary>
        /// The timer is created but not started; the first poll comes from StatusForm_Load. Because
        /// AutoReset is false, each Start produces a single Elapsed event.
        /// </summary>
        public StatusForm(SerialConfiguration configuration)
        {
            InitializeComponent();

            _serialConfiguration = configuration;

            _setVolume = false;

            _timer = new System.Timers.Timer();
            _timer.AutoReset = false;
            _timer.Interval = TIMER_INTERVAL;
            // No SynchronizingObject is set, so Elapsed is raised on a thread-pool thread, not on
            // the UI thread.
            _timer.Elapsed += Timer_Elapsed;
        }

        #endregion

        #region DeviceStatusInfo events

        /// <summary>
        /// Runs on a pool thread. The early return covers a tick that was already pending when the
        /// form began closing.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_closing) return;

            GetDeviceStatusInfo();
        }

        /// <summary>
        /// Called from the polling worker thread. BeginInvoke marshals the update to the UI thread
        /// without blocking the worker; nothing is posted once the form is closing.
        /// </summary>
        void UpdateDeviceStatusInfoControls(DeviceStatusInfo deviceStatus)
        {
            // This is true when the call comes from a polling worker, which is the usual case.
            if (this.InvokeRequired)
            {
                MethodInvoker methodInvoker = delegate()
                {
                    UpdateDeviceStatusInfoControlsImpl(deviceStatus);
                };
                // Checking the flag and posting as one step under the lock means no update can be
                // queued after FormClosing has marked the form as closing.
                lock (_timer)
                    if (!_closing) this.BeginInvoke(methodInvoker);
            }
            else
            {
                UpdateDeviceStatusInfoControlsImpl(deviceStatus);
            }
        }

        /// <summary>
        /// Runs on the UI thread. The flag is checked again because the post may have been queued
        /// just before closing began.
        /// </summary>
        void UpdateDeviceStatusInfoControlsImpl(DeviceStatusInfo deviceStatus)
        {
            if (_closing) return;

            SetDeviceState(deviceStatus);
            SetDeviceProtocol(deviceStatus);
            SetDeviceLedIndicator(deviceStatus);
            SetDeviceButtonPress(deviceStatus);

            SetHealthInfo(deviceStatus);
            SetVolumeInfo(deviceStatus);
            SetPhoneInfo(deviceStatus);
            SetCallerId(deviceStatus);

            // When a volume change has been requested, SetVolume runs once instead of rearming the
            // timer. Its worker issues the next poll itself, and that poll rearms the timer.
            if (_setVolume)
            {
                // The flag is cleared before the write is queued, so a later update rearms the
                // timer normally unless Set is clicked again.
                _setVolume = false;
                SetVolume();
            }
            else
                StartNextStatusTimer();
        }

        
        /// <summary>
        /// Shows "n/a" when the caller ID read failed or came back as an empty string; otherwise it
        /// shows the value as received.
        /// </summary>
        private void SetCallerId(DeviceStatusInfo deviceStatus)
        {
            if (!deviceStatus.CallerIdSuccess || deviceStatus.CallerId == string.Empty)
            {
                labelCallerId.Text = "n/a";
            }
            else
            {
                labelCallerId.Text = deviceStatus.CallerId;
            }
        }

        /// <summary>
        /// Called from worker threads as well as the UI thread. The interval is chosen from the
        /// current failure count before each start; a closing form's timer is not started.
        /// </summary>
        private void StartNextStatusTimer()
        {
            // The interval is set outside the lock, but the start only happens inside it. Example:
            // after six failures in a row, _consecFailCount is 6, which is greater than 5, so the
            // next poll waits 5000 ms.
            if (_consecFailCount > FAILURE_THRESHOLD)
            {
                _timer.Interval = TIMER_LONG_INTERVAL;
            }
            else
            {
                _timer.Interval = TIMER_INTERVAL;
            }
            lock (_timer)
                if (!_closing) _timer.Start();
        }

        /// <summary>
        /// Passed to BesSession.GetDeviceStatusInfo as its callback. It updates the failure count
        /// on the calling thread, then shows either "Failed: " plus the error text, or clears the
        /// status label, posting to the UI thread when needed.
        /// </summary>
        void Completed(bool success, string errorString)
        {
            if (success)
            {
                _consecFailCount = 0;
            }
            else
            {
                _consecFailCount++;
            }

            if (this.InvokeRequired)
            {
                MethodInvoker methodInvoker = delegate()
                {
                    if (!success)
                    {
                        toolStripStatusLabelStatus.Text = "Failed: " + errorString;
                    }
                    else
                    {
                        toolStripStatusLabelStatus.Text = String.Empty;
                    }
                };
                // Uses the same lock-and-flag guard as UpdateDeviceStatusInfoControls, so nothing
                // is posted once closing has begun.
                lock (_timer)
                    if (!_closing) this.BeginInvoke(methodInvoker);
            }
            else
            {
                if (!success)
                {
                    toolStripStatusLabelStatus.Text = "Failed: " + errorString;
                }
                else
                {
                    toolStripStatusLabelStatus.Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Queues a worker that writes _storedVolume through a new session and then continues the
        /// polling chain. It is called in place of rearming the timer.
        /// </summary>
        private void SetVolume()
        {
            WaitCallback workerThreadDelegate = delegate(object o)
            {
                var besSession = new BesSession(_serialConfiguration);
                // SetVolume returns nothing. The poll that follows still runs and reports
                // through Completed.
                besSession.SetVolume(_storedVolume,null, null);

                // The timer was not rearmed on this path, so this queued poll is what keeps
                // polling alive. Without it, status updates would stop after a volume change.
                GetDeviceStatusInfo();
            };

            ThreadPool.QueueUserWorkItem(workerThreadDelegate);
        }

        /// <summary>
        /// Queues one poll on the thread pool. A null result has nothing to display, so the timer
        /// is rearmed directly. Otherwise the rearm happens at the end of the UI update, or the
        /// volume path takes over.
        /// </summary>
        private void GetDeviceStatusInfo()
        {
            WaitCallback workerThreadDelegate = delegate(object o)
            {
                var besSession = new BesSession(_serialConfiguration);
                var deviceStatus = besSession.GetDeviceStatusInfo(null, Completed);
                if (deviceStatus != null)
                {
                    UpdateDeviceStatusInfoControls(deviceStatus);
                }
                else
                {
                    StartNextStatusTimer();
                }
            };

            ThreadPool.QueueUserWorkItem(workerThreadDelegate);
        }
        
        private void SetPhoneInfo(DeviceStatusInfo deviceStatus)
        {
            // The state is read even when StatusSuccess is false, so the Cell Phone group is
            // disabled only when the reported state is Standby.
            groupBoxPhoneInfo.Enabled = !(deviceStatus.State == BesState.Standby);

            //Signal
            checkBoxSignalHasService.Checked = deviceStatus.HasService;
            checkBoxCallStatusConnected.Checked = deviceStatus.IsCallActive;
            // Both progress bars have a Maximum of 5. ProgressBar.Value throws
            // ArgumentOutOfRangeException for values outside 0..5.
            progressBarBatteryCharge.Value = deviceStatus.BatteryCharge;
            progressBarSignalStrength.Value = deviceStatus.SignalStrength;
            checkBoxPowerBatteryWarn.Checked = deviceStatus.HasBatteryWarning;
            checkBoxPowerChangerConn.Checked = deviceStatus.HasChargerConnected;
            checkBoxCallStatusCallSetup.Checked = deviceStatus.IsCallSetup;
            checkBoxCallStatusOnHold.Checked = deviceStatus.IsOnHold;
            checkBoxSignalRoaming.Checked = deviceStatus.IsRoaming;
            labelSignalRoamNetwork.Text = deviceStatus.RoamingNetwork;
        }

        private void SetVolumeInfo(DeviceStatusInfo deviceStatus)
        {
            // Shows "N/A" when the volume read failed, so a stale or default volume is never
            // displayed.
            labelVolumeCurrent.Text = deviceStatus.VolumeSuccess ? deviceStatus.Volume.ToString() : "N/A";
        }

        private void SetHealthInfo(DeviceStatusInfo deviceStatus)
        {
            labelHealthVoltage.Text = string.Format("{0} V",deviceStatus.Voltage);
            // Celsius to Fahrenheit conversion. For example, 25 × 9 = 225, 225 / 5 = 45, and 45 +
            // 32 = 77, giving "25C/77F".
            decimal fahrTemperature = ((decimal)(deviceStatus.Temperature * 9) / 5) + 32;
            labelHealthTemperature.Text = string.Format("{0}C/{1}F", deviceStatus.Temperature,
                fahrTemperature);
        }

        /// <summary>
        /// With AutoCheck false, checking one radio button does not uncheck its siblings, so all of
        /// them are cleared first. A failed status read, or a state not listed below, leaves every
        /// button unchecked.
        /// </summary>
        private void SetDeviceState(DeviceStatusInfo deviceStatusInfo)
        {
            radioButtonStatePairing.Checked = false;
            radioButtonStateLinking.Checked = false;
            radioButtonStateLinked.Checked = false;
            radioButtonStateVoice.Checked = false;
            radioButtonStateRinging.Checked = false;
            radioButtonStateCallActive.Checked = false;
            radioButtonStateSleep.Checked = false;
            radioButtonStateStandBy.Checked = false;
            radioButtonStateMuted.Checked = false;
            radioButtonStateVolume.Checked = false;
            radioButtonStateRedial.Checked = false;
            radioButtonStateOnhold.Checked = false;

            if (deviceStatusInfo.StatusSuccess)
            {
                switch (deviceStatusInfo.State)
                {
                    case BesState.Pairing:
                        radioButtonStatePairing.Checked = true;
                        break;
                    case BesState.Linking:
                        radioButtonStateLinking.Checked = true;
                        break;
                    case BesState.Linked:
                        radioButtonStateLinked.Checked = true;
                        break;
                    case BesState.VoiceDial:
                        radioButtonStateVoice.Checked = true;
                        break;
                    case BesState.Ringing:
                        radioButtonStateRinging.Checked = true;
                        break;
                    case BesState.OnCall:
                        radioButtonStateCallActive.Checked = true;
                        break;
                    case BesState.Sleep:
                        radioButtonStateSleep.Checked = true;
                        break;
                    case BesState.Standby:
                        radioButtonStateStandBy.Checked = true;
                        break;
                    case BesState.Muted:
                        radioButtonStateMuted.Checked = true;
                        break;
                    case BesState.Volume:
                        radioButtonStateVolume.Checked = true;
                        break;
                    case BesState.Redial:
                        radioButtonStateRedial.Checked = true;
                        break;
                    case BesState.OnHold:
                        radioButtonStateOnhold.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as SetDeviceState: clear all three buttons, then check the matching
        /// protocol only if the status read succeeded.
        /// </summary>
        private void SetDeviceProtocol(DeviceStatusInfo deviceStatusInfo)
        {
            radioButtonProtocolClass2.Checked = false;
            radioButtonProtocolGmlan11.Checked = false;
            radioButtonProtocolGmlan29.Checked = false;

            if (deviceStatusInfo.StatusSuccess)
            {
                switch (deviceStatusInfo.ProtocolType)
                {
                    case BesProtocolType.Class2:
                        radioButtonProtocolClass2.Checked = true;
                        break;
                    case BesProtocolType.Gmlan11:
                        radioButtonProtocolGmlan11.Checked = true;
                        break;
                    case BesProtocolType.Gmlan29:
                        radioButtonProtocolGmlan29.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The None LED value checks the Off button. A failed read leaves all three LED buttons
        /// clear.
        /// </summary>
        private void SetDeviceLedIndicator(DeviceStatusInfo deviceStatusInfo)
        {
            radioButtonLedOff.Checked = false;
            radioButtonLedRed.Checked = false;
            radioButtonLedGreen.Checked = false;

            if (deviceStatusInfo.StatusSuccess)
            {
                switch (deviceStatusInfo.Led)
                {
                    case BesLed.None:
                        radioButtonLedOff.Checked = true;
                        break;
                    case BesLed.Red:
                        radioButtonLedRed.Checked = true;
                        break;
                    case BesLed.Green:
                        radioButtonLedGreen.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The None button value, a failed read, or an unlisted value all leave every button-press
        /// indicator clear.
        /// </summary>
        private void SetDeviceButtonPress(DeviceStatusInfo deviceStatusInfo)
        {
            radioButtonPressWhite.Checked = false;
            radioButtonPressBlue.Checked = false;
            radioButtonPressRed.Checked = false;

            if (deviceStatusInfo.StatusSuccess)
            {
                switch (deviceStatusInfo.Button)
                {
                    case BesButton.None:
                        break;
                    case BesButton.Blue:
                        radioButtonPressBlue.Checked = true;
                        break;
                    case BesButton.Red:
                        radioButtonPressRed.Checked = true;
                        break;
                    case BesButton.White:
                        radioButtonPressWhite.Checked = true;
                        break;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Starts the polling chain. Each later poll is queued by the timer or by the volume path.
        /// </summary>
        private void StatusForm_Load(object sender, EventArgs e)
        {
            GetDeviceStatusInfo();
        }

        /// <summary>
        /// Only records the request. The volume is sent after the next status update reaches the UI
        /// thread, and the spinner value is captured now, not at send time.
        /// </summary>
        private void buttonSetVolume_Click(object sender, EventArgs e)
        {
            _setVolume = true;
            _storedVolume = (int) numericUpDownVolume.Value;
        }

        private void StatusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The flag is set before the timer is disposed so that pending ticks and queued UI
            // updates return early. Both happen under the lock that the polling threads take to
            // start the timer or post to the form, so neither happens once the form is closing.
            lock (_timer)
            {
                _closing = true;
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Close raises FormClosing, so the Exit button goes through the same shutdown that stops
        /// the timer.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
