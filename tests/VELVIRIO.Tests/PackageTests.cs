/*
 * Checks how ZipFileWrapper reads packages made by Package, and which firmware exceptions it
 * raises for files that are missing, not zips or badly formed. Each test writes into its own temp
 * file, which Dispose deletes after the test.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using VELVIRIO.Cfw;
using Xunit;

namespace VELVIRIO.Tests
{
    public class PackageTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void ReadsFilesBySignature()
        {
            var image = new byte[] { 1, 2, 3, 250 };
            var firmware = Package.Open(Package.Write(_path, "1", ("1e950f", "3.2.0", image), ("dsp", "5.1.0 build 1200", new byte[] { 9 })));
            // Signatures match regardless of case: 1e950f was written and 1E950F is read, and the
            // same holds for dsp and DSP.
            Assert.Equal(image, firmware.GetFile("1E950F"));
            Assert.Equal("5.1.0 build 1200", firmware.GetFileInformation("DSP").Version);
            // An unknown signature gives null, not an exception.
            Assert.Null(firmware.GetFile("1E9514"));
            firmware.Close();
            // After Close, file information can still be read but the file data cannot.
            Assert.Equal("file1.bin", firmware.GetFileInformation("dsp").FileName);
            Assert.Throws<InvalidOperationException>(() => firmware.GetFile("dsp"));
        }

        [Fact]
        public void BadPackagesBecomeFirmwareErrors()
        {
            File.WriteAllText(_path, "not a zip");
            Assert.Throws<InvalidFirmwareException>(() => Package.Open(_path));
            // Assert.Throws requires the exact type, so a missing path raises FirmwareException
            // itself; the next line says the same explicitly.
            var missing = Assert.Throws<FirmwareException>(() => Package.Open(_path + ".missing"));
            Assert.IsNotType<InvalidFirmwareException>(missing);

            Assert.Equal("Unknown firmware package version", Assert.Throws<InvalidFirmwareException>(() => Package.Open(Package.Write(_path, null))).Message);
            // Format version "1.0" is refused even though "1" is accepted.
            Assert.Equal("Firmware version is not supported", Assert.Throws<InvalidFirmwareException>(() => Package.Open(Package.Write(_path, "1.0"))).Message);

            using (var zip = new ZipOutputStream(File.Create(_path)))
            {
                Package.Add(zip, Package.VERSION, Encoding.UTF8.GetBytes("<FirmwareFormatVersion><Version>1</Version></FirmwareFormatVersion>"));
            }
            // A version entry with no package list is reported as missing information.
            Assert.Equal("Missing firmware information", Assert.Throws<InvalidFirmwareException>(() => Package.Open(_path)).Message);
            using (var zip = new ZipOutputStream(File.Create(_path)))
            {
                Package.Add(zip, Package.VERSION, Encoding.UTF8.GetBytes("<FirmwareFormatVersion><Version>1</Version></FirmwareFormatVersion>"));
                Package.Add(zip, Package.LIST, Encoding.UTF8.GetBytes("<FirmwarePackage><FirmwareFiles>"));
            }
            // A truncated package list must surface as InvalidFirmwareException.
            Assert.Throws<InvalidFirmwareException>(() => Package.Open(_path));
        }
    }
}
