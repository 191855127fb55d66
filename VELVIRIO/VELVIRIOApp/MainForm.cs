using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Serial.Common;

namespace VELVIRIO.VELVIRIOApp
{
    /// <summary>
    /// Main window: the serial port of the unit, and the buttons that open the Status and the
    /// Upgrade windows on it.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ComboBox comboBoxPort = new ComboBox { Name = "comboBoxPort", Location = new Point(12, 12), Width = 200 };
        private readonly Button buttonStatus = new Button { Name = "buttonStatus", Text = "Status", Location = new Point(12, 45), Size = new Size(93, 24) };
        private readonly Button buttonUpgrade = new Button { Name = "buttonUpgrade", Text = "Upgrade", Location = new Point(119, 45), Size = new Size(93, 24) };

        public MainForm()
        {
            Text = "CoSTAR Programming Utility";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            ClientSize = new Size(224, 81);
            comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
            if (comboBoxPort.Items.Count > 0)
            {
                comboBoxPort.SelectedIndex = 0;
            }
            buttonStatus.Click += (sender, e) => ShowWindow(new StatusForm(new SerialConfiguration(comboBoxPort.Text)));
            buttonUpgrade.Click += (sender, e) => ShowWindow(new UpgradeForm(new SerialConfiguration(comboBoxPort.Text)));
            Controls.AddRange(new Control[] { comboBoxPort, buttonStatus, buttonUpgrade });
        }

        /// <summary>
        /// One window at a time, so that only one of them talks to the unit.
        /// </summary>
        private void ShowWindow(Form form)
        {
            using (form)
            {
                form.ShowDialog(this);
            }
        }
    }
}
