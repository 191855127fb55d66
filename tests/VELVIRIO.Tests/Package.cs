/*
 * Builds firmware-package zip files for tests and opens them again through ZipFileWrapper, using
 * the same list and version entry names. Write returns its path, so calls can nest directly inside
 * Open.
 */
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using VELVIRIO.Cfw;

namespace VELVIRIO.Tests
{
    /// <summary>
    /// Writes firmware packages for the tests: the format-version file, the package list and the
    /// files, each listed file with its signature.
    /// </summary>
    internal static class Package
    {
        public const string LIST = "FirmwarePackage.xml";
        public const string VERSION = "FirmwareFormatVersion.xml";

        public static string Write(string path, string formatVersion, params (string Signature, string Version, byte[] Data)[] files)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                // A null formatVersion leaves out the version entry; PackageTests uses that to
                // test a package without one.
                if (formatVersion != null)
                {
                    Add(zip, VERSION, Xml(new FirmwareFormatVersion { Version = formatVersion }));
                }
                var package = new FirmwarePackage { FirmwareFiles = new FirmwareFile[files.Length] };
                for (var i = 0; i < files.Length; i++)
                {
                    // Entries are named by index, so the second file is always file1.bin.
                    var name = "file" + i + ".bin";
                    package.FirmwareFiles[i] = new FirmwareFile { Signature = files[i].Signature, FileName = name, Version = files[i].Version };
                    Add(zip, name, files[i].Data);
                }
                // The list entry is written after all the files it names.
                Add(zip, LIST, Xml(package));
            }
            return path;
        }

        public static ZipFileWrapper Open(string path)
        {
            // ZipFileInfo is given the list and version entry names that Write uses.
            return new ZipFileWrapper(new ZipFileInfo(path, LIST, VERSION));
        }

        private static byte[] Xml(object value)
        {
            var stream = new MemoryStream();
            new XmlSerializer(value.GetType()).Serialize(stream, value);
            return stream.ToArray();
        }

        public static void Add(ZipOutputStream zip, string name, byte[] data)
        {
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }
    }
}
