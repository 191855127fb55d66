/*
 * Tests BesProtocol's reply checks and value mappings, DeviceStatusInfo's text parsing and the
 * capture-line parsing in CaptureMessageFactory, all without a port. ScriptedSerial returns one
 * canned reply per read, in order, and records each command sent as ASCII text, so a test both
 * chooses what the unit "says" and checks the exact commands written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Serial.Common;
using VELVIRIO.BES;
using Xunit;

namespace VELVIRIO.Tests
{
    /// <summary>
    /// Answers each command with the next of the given replies and keeps what was sent.
    /// </summary>
    internal class ScriptedSerial : ISerialCommunication
    {
        private readonly Queue<string> _replies;
        /// <summary>
        /// Commands are kept as text with their terminators, for example "$a0\r".
        /// </summary>
        public readonly List<string> Sent = new List<string>();

        public ScriptedSerial(params string[] replies)
        {
            _replies = new Queue<string>(replies);
        }

        public void SendCommand(byte[] command) { Sent.Add(Encoding.ASCII.GetString(command)); }
        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException once the replies run out.
        /// </summary>
        public byte[] ReceiveResponse() { return Encoding.ASCII.GetBytes(_replies.Dequeue()); }
        /// <summary>
        /// The requested length is ignored, and the whole next reply is returned.
        /// </summary>
        public byte[] ReceiveResponse(int length) { return ReceiveResponse(); }
    }

    public class RulesTests
    {
        [Fact]
        public void HeaderCheckRejectsShortOrForeignReplies()
        {
            // The value follows the "?" in the echoed header, here 12.
            Assert.Equal("12", new BesProtocol(new ScriptedSerial("!$v?12")).GetVolume());
            Assert.Throws<SerialCommunicationException>(() => new BesProtocol(new ScriptedSerial("!$v")).GetVolume());
            // A well-formed reply to a different command is rejected as well.
            Assert.Throws<SerialCommunicationException>(() => new BesProtocol(new ScriptedSerial("!$S1,0,0,1")).GetVersion());
            Assert.Throws<SerialCommunicationException>(() => new BesProtocol(new ScriptedSerial("!$")).GetVersion());
        }

        [Theory]
        [InlineData("1", "2", "20")]
        [InlineData("0", "FF", "0")]
        [InlineData("0", "1", "-20")]
        [InlineData("0", "2", "-40")]
        public void PreAmpMapsSoftwareAndHardwareStages(string software, string hardware, string expected)
        {
            // The software stage ($p) is read before the hardware stage ($a), so the replies are
            // queued in that order.
            Assert.Equal(expected, new BesProtocol(new ScriptedSerial("!$p?" + software, "!$a?" + hardware)).GetPreAmp());
        }

        [Fact]
        public void PreAmpRejectsUnknownCodeAndWritesBothStages()
        {
            // Hardware code 7 is not in the mapping, so GetPreAmp throws.
            Assert.Throws<InvalidOperationException>(() => new BesProtocol(new ScriptedSerial("!$p?0", "!$a?7")).GetPreAmp());
            var serial = new ScriptedSerial("!$a0", "!$p1", "!$a2", "!$p0");
            new BesProtocol(serial).SetPreAmp(20);
            new BesProtocol(serial).SetPreAmp(-40);
            // Each set writes the hardware stage first and then the software stage, each
            // terminated by a carriage return.
            Assert.Equal(new[] { "$a0\r", "$p1\r", "$a2\r", "$p0\r" }, serial.Sent);
        }

        [Fact]
        public void StatusParsingFallsBackOnBadFields()
        {
            // Non-numeric fields mark the status as failed and fall back to Test and None.
            var status = DeviceStatusInfo.Deserialize("x,y,z,w");
            Assert.False(status.StatusSuccess);
            Assert.Equal(new object[] { BesState.Test, BesButton.None, BesLed.None, BesProtocolType.None },
                new object[] { status.State, status.Button, status.Led, status.ProtocolType });
            // Numeric fields can still fail, as with 12 in the first position.
            Assert.False(DeviceStatusInfo.Deserialize("12,0,0,0").StatusSuccess);

            status.SetHealthInfo("12x,30");
            Assert.False(status.HealthSuccess);
            status.SetMicGain("0x1A");
            // The 0x prefix is read as hex: 0x1A is 26.
            Assert.Equal(26, status.MicGain);
            status.SetPreAmp("FF");
            Assert.True(status.PreAmpSuccess);
            status.SetPreAmp("1A");
            // FF is accepted as a pre-amp code but 1A is not.
            Assert.False(status.PreAmpSuccess);
            status.SetPhoneInfo("0,1,2,5,1,1,0,3,0,Net");
            Assert.True(status.IsCallSetup && status.IsOnHold && status.HasBatteryWarning && !status.HasChargerConnected);
            // Before any device configuration is set, the list shows n/a.
            Assert.Contains("Unit Configuration: n/a", status.GetSettingsList());
            status.SetDeviceConfiguration("FF");
            Assert.False(status.HasFm || status.HasSwMicrophone);
            status.SetDeviceConfiguration("02");
            // 02 gives the software microphone without FM, while FF gives neither.
            Assert.True(status.HasSwMicrophone && !status.HasFm);
        }

        [Fact]
        public void CaptureMessagesAreTypedByFirstTokenWidth()
        {
            var class2 = CaptureMessageFactory.CreateMessage("E8 FF A6 03 04 E5");
            Assert.Equal(BesProtocolType.Class2, class2.Protocol);
            // With a two-character first token the line is Class2: header E8, Rx FF, Tx A6, then
            // the data up to the final checksum E5.
            Assert.Equal("03 04", class2.Data);
            Assert.Equal("E8 FF A6 03 04 E5", class2.ToString());
            var shortLine = CaptureMessageFactory.CreateClass2Message("E8 FF A6 E5");
            // A line with no data bytes still rebuilds to the same text.
            Assert.Equal("E8 FF A6 E5", shortLine.ToString());

            var gmlan11 = CaptureMessageFactory.CreateMessage("123 48 69 0A");
            Assert.Equal(BesProtocolType.Gmlan11, gmlan11.Protocol);
            Assert.Equal("123", gmlan11.Pid);
            // A three-character first token makes it Gmlan11 with that token as Pid; 48 and 69
            // print as ASCII H and i, and 0A prints as a dot.
            Assert.Equal("Hi.", gmlan11.GetDataPrintOut());
            Assert.Equal(BesProtocolType.Gmlan29, CaptureMessageFactory.CreateMessage("1234ABCD 01").Protocol);
            // An eight-character first token gives Gmlan29, while four characters, or a single
            // token such as E8FF, gives null.
            Assert.Null(CaptureMessageFactory.CreateMessage("1234 01"));
            Assert.Null(CaptureMessageFactory.CreateMessage("E8FF"));
        }
    }
}
