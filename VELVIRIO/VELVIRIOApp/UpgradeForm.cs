/*
 * Reads the connected device's version and radio settings on a pool thread when the form loads,
 * lets the user pick a firmware file, and runs one of four upgrade paths chosen by the file's
 * extension. Each path marks the form busy through SetFormInProgress, does its serial work on a
 * pool thread, reports through UpgradeProgress and UpgradeCompleted, and then rereads the device
 * through LoadDeviceVersion. Worker threads reach controls only through SafeBeginInvoke, which
 * posts nothing once FormClosing has set _closing. _operationInProgress is shared between threads:
 * it decides whether closing needs confirmation and lets LoadDeviceVersion stop early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VELVIRIO.BES;
using VELVIRIO.Cfw;
using VELVIRIO.Upgrade;
using Serial.Common;

namespace VELVIRIO.VELVIRIOApp
{
    public partial class UpgradeForm : Form
    {
        /// <summary>
        /// Written on the UI thread by SetFormInProgressImpl; read by workers in LoadDeviceVersion
        /// to stop early and by FormClosing to ask for confirmation.
        /// </summary>
        private bool _operationInProgress;

        /// <summary>
        /// Compared case-insensitively; only this extension goes through the MAC range check and
        /// carries a DSP version to display.
        /// </summary>
        private const string DFW_EXT = ".dfw";

        /// <summary>
        /// Null until the file dialog returns OK; cancelling the dialog keeps the earlier choice.
        /// </summary>
        private string _firmwarePath;
        private string _atmelVersion;
        /// <summary>
        /// Filled by SetBlueGigaSettings on a worker thread; while it is empty, UpdateButtonState
        /// keeps Upgrade disabled for .dfw files.
        /// </summary>
        private string _mac;
        private string _bgVersion;
        private readonly SerialConfiguration _serialConfiguration;
        /// <summary>
        /// Set under its lock once the form is closing; the workers post nothing to it after that.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Guards _closing so that checking it and posting in SafeBeginInvoke cannot interleave
        /// with FormClosing deciding to close.
        /// </summary>
        private readonly object _closingLock = new object();

        /// <summary>
        /// Blanks the designer placeholder texts; the new-DSP-version caption stays hidden until a
        /// .dfw package yields a version.
        /// </summary>
        public UpgradeForm(SerialConfiguration serialConfiguration)
        {
            _serialConfiguration = serialConfiguration;
            InitializeComponent();
            labelFirmwareFile.Text = String.Empty;
            labelDspFirmwareVersion.Text = String.Empty;
            labelNewDspFirmwareVersion.Visible = false;
        }

        private void GetFileName()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = "*.cfw;*.txt;*.psr;*.dfw",
                Filter =
                    "All CoStar Firmware (*.cfw;*.txt;*.psr;*.dfw)|*.cfw;*.txt;*.psr;*.dfw|" +
                    "CoStar Firmware (*.cfw)|*.cfw|Text files (*.txt)|*.txt|PSR File (*.psr)|*.psr|DFW File(*.dfw)|*.dfw",
                RestoreDirectory = true,
                SupportMultiDottedExtensions = true
            };

            var result = openFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                // Only the full path is kept; the label shows just the file name, e.g. "fw.dfw".
                _firmwarePath = openFileDialog.FileName;
                labelFirmwareFile.Text = Path.GetFileName(_firmwarePath);
            }
        }

        /// <summary>
        /// Posts a worker's update to the UI thread, unless the form is closing: a closed form is
        /// disposed while the worker may still run.
        /// </summary>
        private void SafeBeginInvoke(MethodInvoker methodInvoker)
        {
            lock (_closingLock)
            {
                // BeginInvoke returns without waiting for the UI thread, so the lock is held only
                // briefly and a UI thread waiting on it in FormClosing is never held up by the
                // posted work.
                if (!_closing) BeginInvoke(methodInvoker);
            }
        }

        /// <summary>
        /// From a worker the change is posted, so _operationInProgress is not yet updated when this
        /// call returns; on the UI thread it takes effect at once.
        /// </summary>
        private void SetFormInProgress(bool inProgress)
        {
            if (InvokeRequired)
            {
                SafeBeginInvoke(() => SetFormInProgressImpl(inProgress));
            }
            else
            {
                SetFormInProgressImpl(inProgress);
            }
        }

        private void SetFormInProgressImpl(bool inProgress)
        {
            _operationInProgress = inProgress;
            buttonGetFirmware.Enabled = !_operationInProgress;
            // Upgrade needs a selected file as well as an idle form.
            buttonUpgrade.Enabled = !_operationInProgress && !String.IsNullOrEmpty(_firmwarePath);
            buttonClose.Enabled = !_operationInProgress;
            if (inProgress)
            {
                // Reset at the start of each operation; the bar is hidden whenever the form is
                // idle.
                toolStripProgressBar.Value = 0;}
            toolStripProgressBar.Visible = inProgress;
        }

        /// <summary>
        /// Runs on a pool thread and needs _operationInProgress set first, because after each slow
        /// device call it stops if the flag has been cleared, for example by a posted
        /// UpgradeCompleted. It reads the version, switches the device to BlueGiga mode to read
        /// MAC, version and name, and then switches back to Normal mode.
        /// </summary>
        private void LoadDeviceVersion()
        {
            using (var besSession = new BesSession(_serialConfiguration))
            {
                besSession.StartSession(UpgradeProgress, UpgradeCompleted);
                var version = besSession.GetVersion(false);
                if (!_operationInProgress)
                {
                    return;
                }
                if (String.IsNullOrEmpty(version))
                {
                    // An empty reply still shows something: the resource error text.
                    version = Properties.Resources.ErrorNoVersion;
                }
                SetVersion(version);
                besSession.SwitchMode(DeviceMode.BlueGiga, false);
                if (!_operationInProgress) return;
                var settings = besSession.GetBlueGigaSettings();
                SetBlueGigaSettings(settings);

                besSession.SwitchMode(DeviceMode.Normal, true);
                besSession.Dispose();
            }

            // Runs after the session is released; the MAC is now known, and for .dfw files Upgrade
            // depends on it.
            SafeUpdateButtonState();
        }

        private void SafeUpdateButtonState()
        {
            if (InvokeRequired)
            {
                SafeBeginInvoke(UpdateButtonState);
            }
            else
            {
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Rules: no file disables Upgrade; a .dfw file needs a MAC read from the device that lies
        /// in the licensed range, otherwise a message appears and Upgrade is disabled; any other
        /// file enables it. The busy flag is not consulted here.
        /// </summary>
        private void UpdateButtonState()
        {
            if (string.IsNullOrWhiteSpace(_firmwarePath))
            {
                buttonUpgrade.Enabled = false;
            }
            else
            {
                string extension = Path.GetExtension(_firmwarePath);
                if (string.Compare(extension, DFW_EXT, true) == 0)
                {
                    // A .dfw chosen before the device load finishes stays disabled until
                    // LoadDeviceVersion calls SafeUpdateButtonState.
                    if (string.IsNullOrWhiteSpace(_mac))
                    {
                        buttonUpgrade.Enabled = false;
                    }
                    else
                    {
                        // The message appears each time this runs with an out-of-range device and
                        // a .dfw file selected.
                        if (!IsMacInRange())
                        {
                            MessageBox.Show(this, "License is required for this udgrade", "License Required",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);

                            buttonUpgrade.Enabled = false;
                        }
                        else
                        {
                            buttonUpgrade.Enabled = !string.IsNullOrWhiteSpace(_firmwarePath);
                            buttonUpgrade.Enabled = true;
                        }
                    }


                }
                else
                {
                    buttonUpgrade.Enabled = true;
                }
            }

        }

        private bool IsMacInRange()
        {
            // Bounds are inclusive. Worked values: "…:22:9a" gives 0x229A = 8858 and "…:26:e4"
            // gives 0x26E4 = 9956, so a device ending "…:24:00" (9216) passes. Only the last two
            // octets are compared.
            return GetMacValue(_mac) >= GetMacValue("00:07:80:92:22:9a") && GetMacValue(_mac) <= GetMacValue("00:07:80:92:26:e4");
        }

        /// <summary>
        /// Needs at least six colon-separated groups, or indexing throws IndexOutOfRangeException;
        /// non-hex digits make int.Parse throw FormatException.
        /// </summary>
        private int GetMacValue(string macString)
        {
            var macAddresses = macString.Split(new [] {":"}, StringSplitOptions.None);

            // Concatenates the fifth and sixth groups, e.g. "22" + "9a" = "229a".
            var my24Bit = macAddresses[4] + macAddresses[5];

            return int.Parse(my24Bit,NumberStyles.HexNumber);
        }

        private void UpgradeForm_Load(object sender, EventArgs e)
        {
            toolStripStatusLabel.Text = "Idle";
            labelVersion.Text = "";
            labelBlueStarName.Text = "";
            // No file is selected yet at this point, so this disables Upgrade.
            SafeUpdateButtonState();

            // Set synchronously on the UI thread before the worker is queued, so LoadDeviceVersion
            // sees the flag as true and does not stop after its first read.
            SetFormInProgress(true);
            ThreadPool.QueueUserWorkItem(o => LoadDeviceVersion());
        }

        private void SetVersion(string version)
        {
            // Stored on the calling thread; only the label update is posted.
            _atmelVersion = version;
            if (InvokeRequired)
            {
                SafeBeginInvoke(() => labelVersion.Text = version);
            }
            else
            {
                labelVersion.Text = version;
            }                                              
        }

        private void SetBlueGigaSettings(Dictionary<string, string> settings)
        {
            // The indexer throws KeyNotFoundException if the device settings lack "MAC", "Version"
            // or "Name".
            _mac = settings["MAC"];
            _bgVersion = settings["Version"];

            if (InvokeRequired)
            {
                SafeBeginInvoke(() =>
                {
                    labelMac.Text = settings["MAC"];
                    labelDspVersion.Text = settings["Version"];
                    labelBlueStarName.Text = settings["Name"];
                });
            }
            else
            {
                labelMac.Text = settings["MAC"];
                labelDspVersion.Text = settings["Version"];
                labelBlueStarName.Text = settings["Name"];
            }
        }

        /// <summary>
        /// The percentage goes straight into the progress bar's Value, which throws
        /// ArgumentOutOfRangeException outside Minimum..Maximum (0..100 unless changed).
        /// </summary>
        private void UpgradeProgress(int percentCompleted, string statusMessage)
        {
            if (InvokeRequired)
            {
                SafeBeginInvoke(() =>
                    {
                        toolStripProgressBar.Value = percentCompleted;
                        toolStripStatusLabel.Text = statusMessage;
                    });
            }
            else
            {
                toolStripProgressBar.Value = percentCompleted;
                toolStripStatusLabel.Text = statusMessage;
            }
        }

        /// <summary>
        /// Clears the busy state and shows the outcome, e.g. (false, "Timeout") shows "Failed:
        /// Timeout". An empty error string adds no suffix.
        /// </summary>
        private void UpgradeCompleted(bool success, string errorString)
        {
            if (InvokeRequired)
            {
                SafeBeginInvoke(() =>
                    {
                        // Inside the posted lambda this runs on the UI thread, so the flag is
                        // cleared synchronously.
                        SetFormInProgress(false);
                        toolStripStatusLabel.Text = success ? "Completed" : "Failed";
                        if (!String.IsNullOrEmpty(errorString))
                        {
                            toolStripStatusLabel.Text += ": " + errorString;
                        }
                    });

            }
            else
            {
                SetFormInProgress(false);
                toolStripStatusLabel.Text = success ? "Completed" : "Failed";
                if (!String.IsNullOrEmpty(errorString))
                {
                    toolStripStatusLabel.Text += ": " + errorString;
                }
            }
        }

        private void ProgramBlueGiga()
        {                      
            SetFormInProgress(true); 
            ThreadPool.QueueUserWorkItem(o =>
                {
                    IEnumerable<byte[]> commands;
                    try
                    {
                        // The file is read on the worker thread; a read failure is reported
                        // through UpgradeCompleted, which leaves the form idle.
                        commands = GetGigaCommands();
                    }
                    catch (FirmwareException exception)
                    {
                        UpgradeCompleted(false, exception.Message);
                        return;
                    }

                    using (var besSession = new BesSession(_serialConfiguration))
                    {
                        besSession.ProgramBlueGiga(commands, UpgradeProgress, UpgradeCompleted);
                    }
 
                    // UpgradeCompleted cleared the flag, and LoadDeviceVersion stops early without
                    // it. From this thread the change is only posted; LoadDeviceVersion reads the
                    // flag after the 500 ms pause.
                    SetFormInProgress(true);
                    Thread.Sleep(500);
                
                LoadDeviceVersion();
                });
        }

        /// <summary>
        /// Each line of the text file becomes one ASCII command with its newline restored, because
        /// ReadLine strips the line ending. File errors are rethrown as FirmwareException.
        /// </summary>
        private IEnumerable<byte[]> GetGigaCommands()
        {
            try
            {
                var commands = new List<byte[]>();

                using (TextReader reader = new StreamReader(new FileStream(_firmwarePath, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    var encoding = new ASCIIEncoding();
                    while ((line = reader.ReadLine()) != null)
                    {
                        // For example, the line "AT" becomes the bytes 0x41 0x54 0x0A.
                        // ASCIIEncoding turns non-ASCII characters into '?'.
                        line += '\n';
                        commands.Add(encoding.GetBytes(line));
                    }
                    reader.Close();
                }
                return commands;
            }
            catch (IOException ioe)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file also ends up here.
                throw new FirmwareException(ioe.Message, ioe);
            }
            catch (System.Security.SecurityException securityException)
            {
                throw new FirmwareException(securityException.Message, securityException);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                throw new FirmwareException(unauthorizedAccessException.Message, unauthorizedAccessException);
            }

        }

        /// <summary>
        /// Opens the package on the UI thread, so an invalid file only shows a message and never
        /// marks the form busy. The worker switches the device to its bootloader, releases that
        /// session before the upgrade session opens the port, and after the upgrade closes the
        /// package and rereads the device.
        /// </summary>
        private void ProgramAtmel()
        {
            ZipFileInfo zipFileInfo;
            ZipFileWrapper firmware;

            try
            {
                zipFileInfo = new ZipFileInfo(_firmwarePath, Properties.Settings.Default.FirmwarePackegeFileName, Properties.Settings.Default.FirmwarePackageVersionFileName);
                firmware = new ZipFileWrapper(zipFileInfo);
            }
            catch (FirmwareException exception)
            {

                MessageBox.Show(this, exception.Message, "Invalid Firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SetFormInProgress(true);
            ThreadPool.QueueUserWorkItem(o =>
                {
                    using (var besSession = new BesSession(_serialConfiguration))
                    {
                        besSession.SwitchToBootloader(UpgradeProgress, null);
                    }
                    Thread.Sleep(500);

                    var upgradeSession = new UpgradeSession(_serialConfiguration);
                    upgradeSession.UpgradeDevice(firmware, UpgradeProgress, UpgradeCompleted);
                    firmware.Close();
                    // Marked busy again so that the restart status and the reread that follows
                    // keep the controls disabled.
                    SetFormInProgress(true);
                    UpgradeProgress(100, "Restarting BlueStar...");
                    // The five-second wait comes before LoadDeviceVersion opens a new session.
                    Thread.Sleep(5000);
                    LoadDeviceVersion();
                });
        }

        private void ProgramPsr()
        {
            SetFormInProgress(true);

            ThreadPool.QueueUserWorkItem(o =>
            {
                var dfuSession = new DfuUpgradeSession(_serialConfiguration);
                // The PSR path passes no package, only the file path.
                dfuSession.UpgradeDfu(null, _firmwarePath, UpgradeProgress, UpgradeCompleted);
                Thread.Sleep(500);

                SetFormInProgress(true);

                LoadDeviceVersion();
            });
        }

        private void ProgramDfw()
        {
            ZipFileInfo zipFileInfo;
            ZipFileWrapper firmware;
            // Marked busy before the package is opened and cleared again on failure, so the
            // controls are disabled while the package is read.
            SetFormInProgress(true);

            try
            {
                zipFileInfo = new ZipFileInfo(_firmwarePath, Properties.Settings.Default.FirmwarePackegeFileName, Properties.Settings.Default.FirmwarePackageVersionFileName);
                firmware = new ZipFileWrapper(zipFileInfo);
            }
            catch (FirmwareException exception)
            {
                SetFormInProgress(false);
                MessageBox.Show(this, exception.Message, "Invalid Firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SetFormInProgress(true);
            ThreadPool.QueueUserWorkItem(o =>
            {
                var dfuSession = new DfuUpgradeSession(_serialConfiguration);
                // The .dfw path passes the opened package and no file path.
                dfuSession.UpgradeDfu(firmware, null, UpgradeProgress, UpgradeCompleted);
                Thread.Sleep(500);
                if (firmware != null)
                {
                    firmware.Close();
                }
                SetFormInProgress(true);

                LoadDeviceVersion();
            });
        }


        /// <summary>
        /// Case-insensitive dispatch, e.g. "FW.CFW" goes to ProgramAtmel; any other extension does
        /// nothing.
        /// </summary>
        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            var ext = Path.GetExtension(_firmwarePath); 

            if (String.Compare(".txt", ext, true) == 0)
            {
                ProgramBlueGiga();
            }
            else if (String.Compare(".cfw", ext, true) == 0)
            {
                ProgramAtmel();
            }
            else if (String.Compare(".psr", ext, true) == 0)
            {
                ProgramPsr();
            }
            else if (String.Compare(DFW_EXT, ext, true) == 0)
            {
                ProgramDfw();
            }
        }

        private void UpgradeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_operationInProgress)
            {

                // The default button is No, so pressing Enter keeps the form open.
                var result = MessageBox.Show(this, "Interupting upgrade. Are you sure?", "Warning", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (DialogResult.Yes != result)
                {
                    e.Cancel = true;
                } 
            }
            lock (_closingLock)
            {
                // Set only when the close goes ahead; from then on SafeBeginInvoke drops every
                // post from workers.
                _closing = !e.Cancel;
            }
        }


        private void buttonGetFirmware_Click(object sender, EventArgs e)
        {
            // Order matters: the new path must be set before the DSP version is read and the
            // Upgrade state is recomputed.
            GetFileName();
            LoadFirmwareVersion();                              
            UpdateButtonState();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoadFirmwareVersion()
        {
            // Only .dfw packages carry a DSP version; any other or absent file hides the version
            // display.
            if (string.IsNullOrWhiteSpace(_firmwarePath) || string.Compare(Path.GetExtension(_firmwarePath), DFW_EXT, true) != 0)
            {
                labelDspFirmwareVersion.Text = string.Empty;
                labelNewDspFirmwareVersion.Visible = false;
            }
            else
            {
                // Cleared first, so a package that fails below shows no version of an earlier one.
                labelDspFirmwareVersion.Text = string.Empty;
                labelNewDspFirmwareVersion.Visible = false;
                ZipFileInfo zipFileInfo;
                ZipFileWrapper firmware;
                try
                {
                    zipFileInfo = new ZipFileInfo(_firmwarePath,
                                                                Properties.Settings.Default.FirmwarePackegeFileName,
                                                                Properties.Settings.Default.FirmwarePackageVersionFileName);
                    firmware = new ZipFileWrapper(zipFileInfo);
                }
                catch (FirmwareException exception)
                {

                    MessageBox.Show(this, exception.Message, "Invalid Firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                // The package is closed right after its "dsp" entry is looked up, before the
                // result is checked.
                var fileInformation = firmware.GetFileInformation("dsp");
                firmware.Close();

                if (fileInformation == null)
                {
                    // A package without a "dsp" entry leaves the version display blank.
                    MessageBox.Show(this, "Expected firmware file is missing.", "Invalid Firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                labelDspFirmwareVersion.Text = fileInformation.Version;

                labelNewDspFirmwareVersion.Visible = true;


            }
        }                                                        
    }
}
