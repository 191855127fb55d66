namespace VELVIRIO.VELVIRIOApp
{
    partial class UpgradeForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeForm));
            this.labelNewDspFirmwareVersion = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.buttonUpgrade = new System.Windows.Forms.Button();
            this.buttonGetFirmware = new System.Windows.Forms.Button();
            this.labelFirmwareFile = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelDspFirmwareVersion = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelDspVersion = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelMac = new System.Windows.Forms.Label();
            this.labelBlueStarName = new System.Windows.Forms.Label();
            this.statusStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelNewDspFirmwareVersion
            // 
            this.labelNewDspFirmwareVersion.AutoSize = true;
            this.labelNewDspFirmwareVersion.Location = new System.Drawing.Point(6, 94);
            this.labelNewDspFirmwareVersion.Name = "labelNewDspFirmwareVersion";
            this.labelNewDspFirmwareVersion.Size = new System.Drawing.Size(137, 13);
            this.labelNewDspFirmwareVersion.TabIndex = 18;
            this.labelNewDspFirmwareVersion.Text = "New DSP Firmware Version";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(100, 25);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(29, 13);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text = "label";
            // 
            // buttonUpgrade
            // 
            this.buttonUpgrade.Location = new System.Drawing.Point(12, 174);
            this.buttonUpgrade.Name = "buttonUpgrade";
            this.buttonUpgrade.Size = new System.Drawing.Size(93, 24);
            this.buttonUpgrade.TabIndex = 5;
            this.buttonUpgrade.Text = "Upgrade";
            this.buttonUpgrade.UseVisualStyleBackColor = true;
            this.buttonUpgrade.Click += new System.EventHandler(this.buttonUpgrade_Click);
            // 
            // buttonGetFirmware
            // 
            this.buttonGetFirmware.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonGetFirmware.Location = new System.Drawing.Point(6, 117);
            this.buttonGetFirmware.Name = "buttonGetFirmware";
            this.buttonGetFirmware.Size = new System.Drawing.Size(93, 24);
            this.buttonGetFirmware.TabIndex = 7;
            this.buttonGetFirmware.Text = "Select Firmware";
            this.buttonGetFirmware.UseVisualStyleBackColor = true;
            this.buttonGetFirmware.Click += new System.EventHandler(this.buttonGetFirmware_Click);
            // 
            // labelFirmwareFile
            // 
            this.labelFirmwareFile.AutoSize = true;
            this.labelFirmwareFile.Location = new System.Drawing.Point(105, 123);
            this.labelFirmwareFile.Name = "labelFirmwareFile";
            this.labelFirmwareFile.Size = new System.Drawing.Size(87, 13);
            this.labelFirmwareFile.TabIndex = 8;
            this.labelFirmwareFile.Text = "labelFirmwareFile";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar,
            this.toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 211);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(377, 22);
            this.statusStrip1.TabIndex = 13;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(150, 16);
            this.toolStripProgressBar.Step = 5;
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(26, 17);
            this.toolStripStatusLabel.Text = "Idle";
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(275, 174);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(93, 24);
            this.buttonClose.TabIndex = 14;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelBlueStarName);
            this.groupBox1.Controls.Add(this.labelDspFirmwareVersion);
            this.groupBox1.Controls.Add(this.labelNewDspFirmwareVersion);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.buttonGetFirmware);
            this.groupBox1.Controls.Add(this.labelFirmwareFile);
            this.groupBox1.Controls.Add(this.labelVersion);
            this.groupBox1.Controls.Add(this.labelDspVersion);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.labelMac);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(356, 156);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "BlueStar Upgrade";
            // 
            // labelDspFirmwareVersion
            // 
            this.labelDspFirmwareVersion.AutoSize = true;
            this.labelDspFirmwareVersion.Location = new System.Drawing.Point(149, 94);
            this.labelDspFirmwareVersion.Name = "labelDspFirmwareVersion";
            this.labelDspFirmwareVersion.Size = new System.Drawing.Size(49, 13);
            this.labelDspFirmwareVersion.TabIndex = 17;
            this.labelDspFirmwareVersion.Text = "label dsp";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "BlueStar Version:";
            // 
            // labelDspVersion
            // 
            this.labelDspVersion.AutoSize = true;
            this.labelDspVersion.Location = new System.Drawing.Point(100, 71);
            this.labelDspVersion.Name = "labelDspVersion";
            this.labelDspVersion.Size = new System.Drawing.Size(86, 13);
            this.labelDspVersion.TabIndex = 9;
            this.labelDspVersion.Text = "label dsp version";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "DSP Version:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(74, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "MAC Address:";
            // 
            // labelMac
            // 
            this.labelMac.AutoSize = true;
            this.labelMac.Location = new System.Drawing.Point(100, 48);
            this.labelMac.Name = "labelMac";
            this.labelMac.Size = new System.Drawing.Size(52, 13);
            this.labelMac.TabIndex = 11;
            this.labelMac.Text = "label mac";
            // 
            // labelBlueStarName
            // 
            this.labelBlueStarName.AutoSize = true;
            this.labelBlueStarName.Location = new System.Drawing.Point(169, 25);
            this.labelBlueStarName.Name = "labelBlueStarName";
            this.labelBlueStarName.Size = new System.Drawing.Size(29, 13);
            this.labelBlueStarName.TabIndex = 19;
            this.labelBlueStarName.Text = "label";
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 233);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.buttonUpgrade);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CoSTAR Programming Utility - Programmer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpgradeForm_FormClosing);
            this.Load += new System.EventHandler(this.UpgradeForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Button buttonUpgrade;
        private System.Windows.Forms.Button buttonGetFirmware;
        private System.Windows.Forms.Label labelFirmwareFile;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelMac;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelDspVersion;
        private System.Windows.Forms.Label labelDspFirmwareVersion;
        private System.Windows.Forms.Label labelNewDspFirmwareVersion;
        private System.Windows.Forms.Label labelBlueStarName;
    }
}
