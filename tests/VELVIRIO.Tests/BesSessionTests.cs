/*
 * Runs BesSession calls against a StandIn unit and checks three things: the values returned, the
 * completions recorded in _completed, and the command lines in unit.Lines. Calls that take a
 * progress and a completion callback pass null for progress and Completed for the completion,
 * while the bool overloads report nothing. Commands to the module go inside StartSession and
 * EndSession, with a switch to DeviceMode.BlueGiga and back to Normal. ReadModule wraps that same
 * sequence to read the module settings back after a change.
 */
using System;
using System.Collections.Generic;
using VELVIRIO.BES;
using Xunit;

namespace VELVIRIO.Tests
{
    public class BesSessionTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty in every test.
        /// </summary>
        private readonly List<string> _completed = new List<string>();

        private void Completed(bool success, string message)
        {
            // A success with an empty message is recorded as "True:", and a failure as "False:"
            // followed by its message.
            _completed.Add(success + ":" + message);
        }

        [Fact]
        public void ReadsVersionAndStatus()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                Assert.Equal("3.1.7", session.GetVersion(null, Completed));
                Assert.True(session.StartSession(null, Completed));
                // This overload takes no callback, so it adds nothing to _completed.
                Assert.Equal("3.1.7", session.GetVersion(true));
                session.EndSession();

                var status = session.GetDeviceStatusInfo(null, Completed);
                // Three completions in call order, one of them carrying the message Success.
                Assert.Equal(new[] { "True:", "True:Success", "True:" }, _completed);
                Assert.Equal(BesState.OnCall, status.State);
                Assert.Equal(BesButton.Blue, status.Button);
                Assert.Equal(BesLed.Green, status.Led);
                Assert.Equal(BesProtocolType.Class2, status.ProtocolType);
                Assert.Equal(12.5m, status.Voltage);
                Assert.Equal(25, status.Temperature);
                Assert.Equal(7, status.Volume);
                Assert.True(status.HasService && status.IsCallActive && status.IsRoaming);
                Assert.Equal(4, status.BatteryCharge);
                Assert.Equal("Stand-in Net", status.RoamingNetwork);
                Assert.Equal("5551234", status.CallerId);
            }
        }

        [Fact]
        public void ReadsAndSetsVolumeAndMicGain()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                Assert.Equal(7, session.GetVolume(null, Completed));
                session.SetVolume(12, null, Completed);
                Assert.Equal(12, session.GetVolume(null, Completed));
                Assert.Equal(10, session.GetMicGain(null, Completed));
                session.SetMicGain(28, null, Completed);
                Assert.Equal(28, session.GetMicGain(null, Completed));
                Assert.All(_completed, c => Assert.StartsWith("True", c));
            }
        }

        [Fact]
        public void ReadsAndSetsGainSettings()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                // A pre-amp of -40 is written as hardware stage 2 and software stage 0, which
                // shows up as the $a2 and $p0 lines below; RulesTests checks the same mapping.
                session.SetGainSettings(5, -40, null, Completed);
                var settings = session.GetGainSettings(null, Completed);
                Assert.Equal(new[] { "True:", "True:" }, _completed);
                Assert.Equal(5, settings.MicGain);
                Assert.Equal(-40, settings.PreAmp);
                // The volume was not set here, so it keeps the unit's 7.
                Assert.Equal(7, settings.Volume);
                Assert.Contains("Pre Amp: -40", settings.GetSettingsList());
                Assert.Contains("FM available: True. SW Mic available: True", settings.GetSettingsList());
                Assert.Contains("$a2 handled, mode Normal", unit.Lines);
                Assert.Contains("$p0 handled, mode Normal", unit.Lines);
            }
        }

        [Fact]
        public void SwitchesModes()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                session.SwitchMode(DeviceMode.PassThrough, null, Completed);
                // Pass-through shows in the unit log as the module mode.
                Assert.NotNull(unit.WaitFor("$P handled, mode Module"));
                session.SwitchMode(DeviceMode.Normal, null, Completed);
                Assert.True(session.StartSession(null, Completed));
                session.SwitchMode(DeviceMode.BlueGiga, false);
                session.SwitchMode(DeviceMode.Normal, true);
                session.EndSession();
                session.SwitchToBootloader(null, Completed);
                Assert.NotNull(unit.WaitFor("$B handled, mode Bootloader"));
                // Four completions: the two SwitchMode calls that take a callback, StartSession
                // and SwitchToBootloader; the bool overloads add none.
                Assert.Equal(new[] { "True:", "True:", "True:", "True:" }, _completed);
                Assert.True(StandIn.Until(() => Array.FindAll(unit.Lines, l => l == "module $N").Length == 2));
            }
        }

        [Fact]
        public void ReadsModuleSettings()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                Assert.True(session.StartSession(null, Completed));
                session.SwitchMode(DeviceMode.BlueGiga, false);
                var settings = session.GetBlueGigaSettings();
                var raw = session.GetBlueGigaSettingsRaw();
                session.SwitchMode(DeviceMode.Normal, true);
                session.EndSession();

                Assert.Equal("00:07:80:12:34:56", settings[DfuProtocol.MAC_SETTING]);
                Assert.Equal("Stand-in Unit", settings[DfuProtocol.NAME_SETTING]);
                Assert.Equal("1234", settings[DfuProtocol.PASSWORD_SETTING]);
                Assert.Equal("5.0.2 build 1100", settings[DfuProtocol.VERSION_SETTING]);
                Assert.Equal("True", settings[DfuProtocol.HFP_PROFILE_SETTING]);
                Assert.Equal("False", settings[DfuProtocol.A2DP_PROFILE_SETTING]);
                Assert.Equal("1", settings[DfuProtocol.PAIRED_PHONE_COUNT_SETTING]);
                // Only lines holding NAME or equal to READY. are kept; the name command must come
                // before READY.
                Assert.Equal(new[] { "SET BT NAME Stand-in Unit", "READY." }, raw.FindAll(l => l.Contains("NAME") || l == "READY."));
                // Of these calls only StartSession takes a completion callback.
                Assert.Equal(new[] { "True:" }, _completed);
            }
        }

        private static Dictionary<string, string> ReadModule(BesSession session)
        {
            // Null callbacks keep _completed untouched, so a test's own completion checks are not
            // affected.
            Assert.True(session.StartSession(null, null));
            session.SwitchMode(DeviceMode.BlueGiga, false);
            var settings = session.GetBlueGigaSettings();
            session.SwitchMode(DeviceMode.Normal, false);
            session.EndSession();
            return settings;
        }

        [Fact]
        public void ChangesModuleProfilesAuthenticationAndPairings()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                Assert.True(session.StartSession(null, Completed));
                session.SwitchMode(DeviceMode.BlueGiga, false);
                session.SetBlueGigaProfiles(enableHfp: false, enableA2dp: true, enableAvr: true);
                session.SetBlueGigaAuthentication("Car Kit", "4321");
                session.SwitchMode(DeviceMode.Normal, false);
                session.EndSession();
                var settings = ReadModule(session);
                Assert.Equal("False", settings[DfuProtocol.HFP_PROFILE_SETTING]);
                Assert.Equal("True", settings[DfuProtocol.A2DP_PROFILE_SETTING]);
                Assert.Equal("True", settings[DfuProtocol.AVR_PROFILE_SETTING]);
                Assert.Equal("Car Kit", settings[DfuProtocol.NAME_SETTING]);
                Assert.Equal("4321", settings[DfuProtocol.PASSWORD_SETTING]);

                // True means the module was reached; settings holds what it reports after
                // clearing.
                Assert.True(session.ClearPhoneProfiles(out settings));
                session.EndSession();
                Assert.Equal("0", settings[DfuProtocol.PAIRED_PHONE_COUNT_SETTING]);
                // A fresh read confirms that the cleared pairings persisted.
                Assert.Equal("0", ReadModule(session)[DfuProtocol.PAIRED_PHONE_COUNT_SETTING]);

                // Left in pass-through, the unit does not switch to the module: nothing is cleared.
                session.SwitchMode(DeviceMode.PassThrough, null, Completed);
                Assert.False(session.ClearPhoneProfiles(out settings));
            }
        }

        [Fact]
        public void FactoryResetRestoresUnitAndModule()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                // The arguments are mic gain 6, pre-amp 20 and volume 9, in that order, as the
                // gains read back below show.
                Assert.True(session.FactoryReset(6, 20, 9));
                session.EndSession();
                var settings = ReadModule(session);
                Assert.Equal("BlueSTAR II", settings[DfuProtocol.NAME_SETTING]);
                Assert.Equal("0000", settings[DfuProtocol.PASSWORD_SETTING]);
                Assert.Equal("True", settings[DfuProtocol.HFP_PROFILE_SETTING]);
                Assert.Equal("0", settings[DfuProtocol.PAIRED_PHONE_COUNT_SETTING]);
                var gains = session.GetGainSettings(null, null);
                Assert.Equal(new[] { 6, 20, 9 }, new[] { gains.MicGain, gains.PreAmp, gains.Volume });
            }
        }

        [Fact]
        public void TunesAndProgramsModule()
        {
            using (var unit = new StandIn())
            using (var session = new BesSession(unit.Configuration))
            {
                var ascii = System.Text.Encoding.ASCII;
                // Each byte array holds one command line ending in a newline.
                session.SetBlueGigaTune(new[] { ascii.GetBytes("SET CONTROL GAIN 9 9\n") }, null, Completed);
                session.ProgramBlueGiga(new[] { ascii.GetBytes("SET BT NAME Programmed\n"), ascii.GetBytes("SET BT AUTH * 9999\n") }, null, Completed);
                Assert.Equal(new[] { "True:", "True:" }, _completed);

                var settings = ReadModule(session);
                Assert.Equal("Programmed", settings[DfuProtocol.NAME_SETTING]);
                Assert.Equal("9999", settings[DfuProtocol.PASSWORD_SETTING]);
                Assert.Contains("module SET CONTROL GAIN 9 9", unit.Lines);
                Assert.Contains("$U handled, mode Normal", unit.Lines);
            }
        }

        [Fact]
        public void CapturesClass2BusLines()
        {
            // Declared outside the using block so that its read thread can be checked after the
            // unit is disposed.
            ICaptureReader reader;
            using (var unit = new StandIn())
            {
                using (var session = new BesSession(unit.Configuration))
                {
                    // The session is disposed before the reader is made on the same configuration.
                    session.SwitchMode(DeviceMode.Dump, null, Completed);
                }
                var messages = new List<CaptureMessage>();
                reader = new Class2Reader(unit.Configuration);
                // LineRead comes in on the reader's thread, so the list is locked on both sides.
                reader.LineRead += (sender, e) => { lock (messages) messages.Add(e.Message); };
                Assert.True(reader.Start());
                Assert.True(StandIn.Until(() => { lock (messages) return messages.Count >= 4; }));

                Assert.Equal(new[] { "True:" }, _completed);
                CaptureMessage message;
                lock (messages) message = messages.Find(m => m.Header == "E8");
                Assert.Equal(BesProtocolType.Class2, message.Protocol);
                // The checksum field keeps a leading space, exactly as the reader yields it.
                Assert.Equal(new[] { "FF", "A6", "03", " E5" }, new[] { message.Rx, message.Tx, message.Data, message.CheckSum });
            }
            // The line is gone: the reader's thread ends rather than reading on.
            Assert.True(((System.Threading.Thread)Ui.Field(reader, "_readThread")).Join(5000));
            // Stop is still called after the thread has already ended.
            reader.Stop();
        }

        [Fact]
        public void PortWithoutUnitEndsInFailedCompletion()
        {
            var progress = new List<int>();
            using (var session = new BesSession(new Serial.Common.SerialConfiguration("/nonexistent/port")))
            {
                // With no port, GetVersion returns null but still reports progress, ending at 100.
                Assert.Null(session.GetVersion((p, m) => progress.Add(p), Completed));
                Assert.False(session.StartSession(null, Completed));
            }
            // A StandIn made withUnit: false gives a line with no unit answering, so the status
            // read fails and CallerId stays null.
            using (var line = new StandIn(withUnit: false))
            using (var session = new BesSession(line.Configuration))
            {
                Assert.Null(session.GetDeviceStatusInfo(null, Completed).CallerId);
            }
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.Equal(3, _completed.Count);
            // Each of the three completions must be a failure with a non-empty message.
            Assert.All(_completed, c => Assert.Matches("^False:.+", c));
        }
    }
}
