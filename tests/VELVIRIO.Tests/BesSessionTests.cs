using System;
using System.Collections.Generic;
using VELVIRIO.BES;
using Xunit;

namespace VELVIRIO.Tests
{
    public class BesSessionTests
    {
        private readonly List<string> _completed = new List<string>();

        private void Completed(bool success, string message)
        {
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
                Assert.Equal("3.1.7", session.GetVersion(true));
                session.EndSession();

                var status = session.GetDeviceStatusInfo(null, Completed);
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
    }
}
