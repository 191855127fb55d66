/*
 * Drives the MainForm, StatusForm and UpgradeForm windows against a StandIn unit, then checks both
 * the controls on screen and the lines the unit logs. Controls, private fields such as _timer,
 * _firmwarePath and _operationInProgress, and private handlers are reached by name through the Ui
 * helpers, so renaming any of them breaks these tests. StandIn.Until waits on conditions such as a
 * status text, a timer interval or a count of log lines. Firmware files are written to temp paths
 * with the extension of the kind being tested, and are deleted once each test ends.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VELVIRIO.VELVIRIOApp;
using Xunit;

namespace VELVIRIO.Tests
{
    public class AppTests
    {
        /// <summary>
        /// The status and upgrade windows are found by these exact captions, so changing a form's
        /// Text breaks the lookup.
        /// </summary>
        private const string STATUS_TITLE = "CoSTAR Programming Utility - Status";
        private const string UPGRADE_TITLE = "CoSTAR Programming Utility - Programmer";

        /// <summary>
        /// Used where a single control is read and nothing else needs to happen in the same Ui.Do
        /// call.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return Ui.Do(() => Ui.Find<T>(form, name));
        }

        /// <summary>
        /// Closes the status window between two polls: once a poll has ended, its timer runs.
        /// </summary>
        private static void CloseStatus(Form status)
        {
            var timer = (System.Timers.Timer)Ui.Field(status, "_timer");
            Assert.True(StandIn.Until(() => Ui.Do(() =>
            {
                // Returning false makes StandIn.Until check again, so Close runs only in a gap
                // when the timer is enabled.
                if (!timer.Enabled) return false;
                status.Close();
                return true;
            })));
        }

        [Fact]
        public void MainWindowOpensStatusAndUpgradeWindowsForChosenPort()
        {
            using (var unit = new StandIn())
            {
                var main = Ui.Do(() => { var form = new MainForm(); form.Show(); return form; });
                var ports = Find<ComboBox>(main, "comboBoxPort");
                // The combo must list exactly the ports the system reports, in the same order.
                Assert.Equal(SerialPort.GetPortNames(), Ui.Do(() => ports.Items.Cast<string>().ToArray()));
                // Sets the unit's port as the chosen one, so the Status and Upgrade buttons open
                // their windows on it.
                Ui.Do(() => ports.Text = unit.PortName);

                Ui.Post(() => Ui.Find<Button>(main, "buttonStatus").PerformClick());
                var status = Ui.Window(STATUS_TITLE);
                // The status window must be owned by the main window.
                Assert.Same(main, Ui.Do(() => status.Owner));
                CloseStatus(status);

                Ui.Post(() => Ui.Find<Button>(main, "buttonUpgrade").PerformClick());
                var upgrade = Ui.Window(UPGRADE_TITLE);
                // The upgrade window reads the unit when it opens; 3.1.7 is the version this unit
                // reports, also expected in BesSessionTests.
                Assert.True(StandIn.Until(() => Ui.Status(upgrade) == "Completed"));
                Assert.Equal("3.1.7", Find<Label>(upgrade, "labelVersion").Text);
                Ui.Do(upgrade.Close);
                Ui.Do(main.Close);
            }
        }

        [Fact]
        public void StatusWindowPollsAndShowsTheUnit()
        {
            using (var unit = new StandIn())
            {
                var status = Ui.Do(() => { var form = new StatusForm(unit.Configuration); form.Show(); return form; });
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // Each handled $c line counts as one poll; three of them show that polling keeps
                // going on its own.
                Assert.True(StandIn.Until(() => unit.Lines.Count(l => l.StartsWith("$c handled")) >= 3));
                // Three polls taking between 900 and 5000 ms shows they are spaced by the timer,
                // neither run back to back nor stalled.
                Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);

                var shown = Ui.Do(() => new object[]
                {
                    Ui.Find<RadioButton>(status, "radioButtonStateCallActive").Checked,
                    Ui.Find<RadioButton>(status, "radioButtonProtocolClass2").Checked,
                    Ui.Find<RadioButton>(status, "radioButtonLedGreen").Checked,
                    Ui.Find<RadioButton>(status, "radioButtonPressBlue").Checked,
                    Ui.Find<Label>(status, "labelHealthVoltage").Text,
                    Ui.Find<Label>(status, "labelHealthTemperature").Text,
                    Ui.Find<CheckBox>(status, "checkBoxSignalHasService").Checked,
                    Ui.Find<CheckBox>(status, "checkBoxCallStatusConnected").Checked,
                    Ui.Find<ProgressBar>(status, "progressBarBatteryCharge").Value,
                    Ui.Find<ProgressBar>(status, "progressBarSignalStrength").Value,
                    Ui.Find<Label>(status, "labelSignalRoamNetwork").Text,
                    Ui.Find<Label>(status, "labelCallerId").Text,
                    Ui.Find<GroupBox>(status, "groupBox6").Visible
                });
                // Values match by position with the array read above; 25C/77F gives the unit's 25
                // degrees in both scales (25 × 9/5 + 32 = 77), and groupBox6 must be hidden.
                Assert.Equal(new object[] { true, true, true, true, "12.5 V", "25C/77F", true, true, 4, 3, "Stand-in Net", "5551234", false }, shown);

                // Set sends the volume once; the polls then go on as before.
                Ui.Do(() => { Ui.Find<NumericUpDown>(status, "numericUpDownVolume").Value = 12; Ui.Call(status, "buttonSetVolume_Click", null, System.EventArgs.Empty); });
                // WaitFor yields null when the line does not come, so NotNull fails the test in
                // that case.
                Assert.NotNull(unit.WaitFor("$v12 handled"));
                var polls = unit.Lines.Count(l => l.StartsWith("$c handled"));
                // Counting from the poll total taken just before shows that at least three more
                // polls follow the volume set.
                Assert.True(StandIn.Until(() => unit.Lines.Count(l => l.StartsWith("$c handled")) >= polls + 3));
                // Exactly one $v12 line proves the volume went out once and was not repeated by
                // later polls.
                Assert.Single(unit.Lines, l => l.StartsWith("$v12 handled"));
                CloseStatus(status);
            }
        }

        [Fact]
        public void StatusWindowShowsFailuresAndSlowsDown()
        {
            // No unit answers on this port, so every poll fails.
            var status = Ui.Do(() => { var form = new StatusForm(new Serial.Common.SerialConfiguration("/nonexistent/port")); form.Show(); return form; });
            var timer = (System.Timers.Timer)Ui.Field(status, "_timer");
            // After a failed poll the interval becomes 5000 ms; waiting for that value is how the
            // slowdown is seen.
            Assert.True(StandIn.Until(() => timer.Interval == 5000));
            Assert.StartsWith("Failed: ", Ui.Status(status, "toolStripStatusLabelStatus"));
            CloseStatus(status);

            // A poll that ends after the window has closed calls these on its own thread.
            Ui.Call(status, "Completed", false, "late");
            // Along with the Completed call above, these must return without throwing even though
            // the window is closed; an exception fails the test.
            Ui.Call(status, "UpdateDeviceStatusInfoControls", new VELVIRIO.BES.DeviceStatusInfo());
            Ui.Call(status, "StartNextStatusTimer");
        }

        /// <summary>
        /// Returns only after the window's first read of the unit has reached Completed, so each
        /// test starts from an idle window.
        /// </summary>
        private static Form OpenUpgrade(StandIn unit)
        {
            var upgrade = Ui.Do(() => { var form = new UpgradeForm(unit.Configuration); form.Show(); return form; });
            Assert.True(StandIn.Until(() => Ui.Status(upgrade) == "Completed"));
            return upgrade;
        }

        /// <summary>
        /// Does what the window does once its file dialog has given a file, and returns the title
        /// of the message box that it shows, which is then closed; null if none came.
        /// </summary>
        private static string SelectFirmware(Form upgrade, string path)
        {
            Ui.SetField(upgrade, "_firmwarePath", path);
            Ui.Post(() => { Ui.Call(upgrade, "LoadFirmwareVersion"); Ui.Call(upgrade, "UpdateButtonState"); });
            // Half a second for the posted calls to run and any box to appear; a box that shows up
            // later is missed, and null is returned.
            Thread.Sleep(500);
            // The box is told apart as a modal form, other than the upgrade window, whose title is
            // not empty.
            var box = Ui.Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != upgrade && f.Text != "" && f.Modal));
            if (box == null) return null;
            var text = Ui.Do(() => box.Text);
            Ui.Do(box.Close);
            return text;
        }

        [Fact]
        public void UpgradeWindowShowsUnitAndModule()
        {
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                Assert.Equal(new[] { "3.1.7", "00:07:80:12:34:56", "5.0.2 build 1100", "Stand-in Unit" }, Ui.Do(() => new[] {
                    Ui.Find<Label>(upgrade, "labelVersion").Text, Ui.Find<Label>(upgrade, "labelMac").Text,
                    Ui.Find<Label>(upgrade, "labelDspVersion").Text, Ui.Find<Label>(upgrade, "labelBlueStarName").Text }));
                Ui.Do(upgrade.Close);
            }
        }

        [Fact]
        public void SelectingFirmwareShowsDspVersionAndKeepsLicenceCheck()
        {
            var path = Path.GetTempFileName() + ".dfw";
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                // Plain text under a .dfw name must be refused with an Invalid Firmware box.
                File.WriteAllText(path, "not a package");
                Assert.StartsWith("Invalid Firmware", SelectFirmware(upgrade, path));

                // A well-formed package with a dsp entry passes the format checks, but the box
                // asks for a licence while the new DSP version is shown and Upgrade stays
                // disabled.
                Package.Write(path, "1", ("dsp", "5.1.0 build 1200", new byte[] { 1 }));
                Assert.StartsWith("License Required", SelectFirmware(upgrade, path));
                Assert.Equal("5.1.0 build 1200", Find<Label>(upgrade, "labelDspFirmwareVersion").Text);
                Assert.True(Find<Label>(upgrade, "labelNewDspFirmwareVersion").Visible);
                Assert.False(Find<Button>(upgrade, "buttonUpgrade").Enabled);
                Ui.Do(upgrade.Close);
            }
            File.Delete(path);
        }

        private static void Upgrade(Form upgrade, string path)
        {
            Ui.SetField(upgrade, "_firmwarePath", path);
            Ui.Do(() => Ui.Call(upgrade, "UpdateButtonState"));
            // A true _operationInProgress right after the click shows the button was enabled and
            // the upgrade had begun.
            Assert.True(Ui.Do(() => { Ui.Find<Button>(upgrade, "buttonUpgrade").PerformClick(); return (bool)Ui.Field(upgrade, "_operationInProgress"); }));
        }

        [Fact]
        public void UpgradesModuleFromTextFileThenReadsUnitAgain()
        {
            var path = Path.GetTempFileName() + ".txt";
            File.WriteAllText(path, "SET BT NAME From Text\nSET BT AUTH * 2468\n");
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                // path + ".txt" names a file that was never written, so this run must end in
                // Failed: and clear _operationInProgress before the real file is tried.
                Upgrade(upgrade, path + ".txt");
                Assert.True(StandIn.Until(() => Ui.Status(upgrade).StartsWith("Failed: ") && !(bool)Ui.Do(() => Ui.Field(upgrade, "_operationInProgress"))));

                Upgrade(upgrade, path);
                // The module receives the text file's lines as commands; the name From Text then
                // appears only when the unit is read again.
                Assert.NotNull(unit.WaitFor("module SET BT NAME From Text"));
                Assert.True(StandIn.Until(() => Find<Label>(upgrade, "labelBlueStarName").Text == "From Text" && Ui.Status(upgrade) == "Completed"));
                Ui.Do(upgrade.Close);
            }
            File.Delete(path);
        }

        [Fact]
        public void UpgradesUnitFromCfwPackageThenReadsUnitAgain()
        {
            var path = Path.GetTempFileName() + ".cfw";
            var image = UpgradeTests.Image(3000);
            // One 3000-byte image under signature 1E950F, version 3.2.0.
            Package.Write(path, "1", ("1E950F", "3.2.0", image));
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                Upgrade(upgrade, path);
                // The unit logs the size and SHA-1 of what was flashed; a match proves the whole
                // image arrived unchanged.
                Assert.NotNull(unit.WaitFor("flash holds 3000 bytes, sha1 " + UpgradeTests.Sha1(image)));
                Assert.True(StandIn.Until(() => Ui.Status(upgrade) == "Restarting BlueStar..."));
                Assert.True(StandIn.Until(() => Ui.Status(upgrade) == "Completed", 15000));
                // Two normal-mode $V lines: one from opening the window and one from reading the
                // unit again after the restart.
                Assert.Equal(2, unit.Lines.Count(l => l == "$V handled, mode Normal"));
                Ui.Do(upgrade.Close);
            }
            File.Delete(path);
        }

        [Fact]
        public void ClosingDuringUpgradeAsksFirst()
        {
            var path = Path.GetTempFileName() + ".cfw";
            Package.Write(path, "1", ("1E950F", "3.2.0", UpgradeTests.Image(3000)));
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                Upgrade(upgrade, path);
                // While an upgrade runs, Close must ask first with a Warning box.
                Ui.Post(upgrade.Close);
                var box = Ui.Window("Warning");
                Ui.Do(() => box.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick());
                Assert.True(StandIn.Until(() => Ui.Do(() => !box.Visible)));
                // Answering No must leave the window shown and the upgrade still in progress.
                Assert.True(Ui.Do(() => upgrade.Visible && (bool)Ui.Field(upgrade, "_operationInProgress")));

                // Yes closes the window; the upgrade goes on to its end, reading the unit again.
                Assert.True(StandIn.Until(() => Ui.Status(upgrade) == "Restarting BlueStar..."));
                Ui.Post(upgrade.Close);
                box = Ui.Window("Warning");
                Ui.Do(() => box.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick());
                Assert.True(StandIn.Until(() => Ui.Do(() => upgrade.IsDisposed)));
                // The second module $N line shows the upgrade went on after the window was
                // disposed.
                Assert.True(StandIn.Until(() => unit.Lines.Count(l => l == "module $N") == 2, 20000));
                Thread.Sleep(500);
            }
            File.Delete(path);
        }

        [Fact]
        public void UpgradesModuleFromPsrFileThenReadsUnitAgain()
        {
            var path = Path.GetTempFileName() + ".psr";
            var image = UpgradeTests.Image(2000);
            File.WriteAllBytes(path, image);
            using (var unit = new StandIn())
            {
                var upgrade = OpenUpgrade(unit);
                Upgrade(upgrade, path);
                // A .psr file is sent as the raw bytes; the unit reports all 2000 of them along
                // with their SHA-1.
                Assert.NotNull(unit.WaitFor("DFU received 2000 bytes, sha1 " + UpgradeTests.Sha1(image)));
                Assert.True(StandIn.Until(() => unit.Lines.Count(l => l == "$V handled, mode Normal") == 2 && Ui.Status(upgrade) == "Completed"));
                Ui.Do(upgrade.Close);
            }
            File.Delete(path);
        }
    }
}
