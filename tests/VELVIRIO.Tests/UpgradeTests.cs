using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using VELVIRIO.BES;
using VELVIRIO.Upgrade;
using Xunit;

namespace VELVIRIO.Tests
{
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary file,
        /// which Dispose deletes.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();
        private readonly List<string> _progress = new List<string>();
        private readonly List<string> _completed = new List<string>();

        public void Dispose()
        {
            File.Delete(_path);
        }

        /// <summary>
        /// Recorded as "percent:message"; bool formats as True or False, so a success with an empty
        /// message reads "True:".
        /// </summary>
        private void Progress(int percent, string message) { _progress.Add(percent + ":" + message); }
        private void Completed(bool success, string message) { _completed.Add(success + ":" + message); }

        internal static byte[] Image(int length)
        {
            var image = new byte[length];
            // Seeding with the length makes the same length always yield the same bytes.
            new Random(length).NextBytes(image);
            return image;
        }

        internal static string Sha1(byte[] data)
        {
            // BitConverter yields uppercase pairs with dashes; removing the dashes leaves plain
            // uppercase hex, e.g. "0A1B…".
            using (var sha1 = SHA1.Create()) return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "");
        }

        [Fact]
        public void FlashesUnitFromPackage()
        {
            var image = Image(1001);
            var firmware = Package.Open(Package.Write(_path, "1", ("dsp", "1", new byte[] { 1 }), ("1e950f", "3.2.0", image)));
            using (var unit = new StandIn())
            {
                // The unit is switched to the bootloader before UpgradeSession flashes it.
                new BesSession(unit.Configuration).SwitchToBootloader(null, null);
                new UpgradeSession(unit.Configuration).UpgradeDevice(firmware, Progress, Completed);

                // Exactly one completion, with success and an empty message.
                Assert.Equal(new[] { "True:" }, _completed);
                Assert.Equal("100:Firmware upgraded", _progress[_progress.Count - 1]);
                Assert.NotNull(unit.WaitFor("flash holds 1001 bytes, sha1 " + Sha1(image)));
                Assert.Equal("3.1.7", new BesSession(unit.Configuration).GetVersion(null, null));
            }
        }

        [Fact]
        public void PackageWithoutFileForSignatureFails()
        {
            var firmware = Package.Open(Package.Write(_path, "1", ("1E9514", "3.2.0", Image(10))));
            using (var unit = new StandIn())
            {
                new BesSession(unit.Configuration).SwitchToBootloader(null, null);
                new UpgradeSession(unit.Configuration).UpgradeDevice(firmware, Progress, Completed);
                // With no entry for the unit's signature, the same message arrives both as the
                // failure and as the final 100% progress.
                Assert.Equal(new[] { "False:No firmware for device signature 1E950F" }, _completed);
                Assert.Equal("100:No firmware for device signature 1E950F", _progress[_progress.Count - 1]);
                Assert.Equal("3.1.7", new BesSession(unit.Configuration).GetVersion(null, null));
            }
        }

        [Fact]
        public void UpgradesModuleFromPsrFile()
        {
            var image = Image(700);
            File.WriteAllBytes(_path, image);
            using (var unit = new StandIn())
            {
                // The first argument is null, and the image is read from the file at _path.
                new DfuUpgradeSession(unit.Configuration).UpgradeDfu(null, _path, Progress, Completed);
                Assert.Equal(new[] { "True:" }, _completed);
                Assert.NotNull(unit.WaitFor("DFU received 700 bytes, sha1 " + Sha1(image)));
                Assert.Equal("3.1.7", new BesSession(unit.Configuration).GetVersion(null, null));

                // A missing file must fail; only the "False:" prefix is fixed, and it is the
                // second recorded completion.
                new DfuUpgradeSession(unit.Configuration).UpgradeDfu(null, _path + ".missing", Progress, Completed);
                Assert.StartsWith("False:", _completed[1]);
            }
        }
    }
}
