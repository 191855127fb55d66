using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

using ICSharpCode.SharpZipLib.Zip;

namespace VELVIRIO.Cfw
{
	/// <summary>
	/// Zip file wrapper. Supports VELVIRIO firmware package format
	/// </summary>
	public class ZipFileWrapper
	{
		/// <summary>
		/// Firmware package format version, that is supported by this class
		/// </summary>
		private const string SUPPORTED_FIRMWARE_PACKAGE_VERSION = "1";

		/// <summary>
		/// Object is closed
		/// </summary>
		private bool _closed;

		/// <summary>
		/// Encapsulated zip file object
		/// </summary>
		private readonly ZipFile _zipFile;

		/// <summary>
		/// Firmware package object
		/// </summary>
		private FirmwarePackage _package;

		/// <summary>
		/// Initializes the ZipFileWrapper class.
		/// </summary>
		/// <param name="fileInfo">Archive file information</param>
		/// <exception cref="FirmwareException">If error while parsing file occurs</exception>
		public ZipFileWrapper(ZipFileInfo fileInfo)
		{
		    try
		    {
		        _zipFile = new ZipFile(fileInfo.FileName);
		        _closed = false;
		    }
		    catch(ZipException zipException)
		    {
		        // A zip that cannot be parsed means a bad package, so it becomes
		        // InvalidFirmwareException; plain I/O failures stay FirmwareException.
		        throw new InvalidFirmwareException(string.Empty, zipException);
		    }
		    catch(IOException exception)
		    {
		        throw new FirmwareException(string.Empty, exception);
		    }

		    try
		    {
		        // The format version is checked before the file list is read, so a package of
		        // another format is rejected before its list is parsed.
		        CheckPackageFormatVersion(fileInfo.VersionFileName);
		        LoadFirmwarePackage(fileInfo.PackageInfoFileName);
		    }
		    catch
		    {
		        // The archive is already open here, so it must be closed before rethrowing or the
		        // file handle stays held, whatever the error.
		        Close();
		        throw;
		    }
		}

		/// <summary>
		/// Creates reader settings that do not process DTDs or resolve external resources
		/// </summary>
		private static XmlReaderSettings CreateSafeReaderSettings()
		{
		    XmlReaderSettings settings = new XmlReaderSettings();
		    // Package XML comes from the archive, so DTDs are refused and no external resources
		    // are fetched.
		    settings.DtdProcessing = DtdProcessing.Prohibit;
		    settings.XmlResolver = null;
		    return settings;
		}

		/// <summary>
		/// Loads firmware package information
		/// </summary>
		private void LoadFirmwarePackage(string fileName)
		{
			int index = _zipFile.FindEntry(fileName, true);
			if(index == -1)
			    throw new InvalidFirmwareException("Missing firmware information");
		    using (Stream stream = _zipFile.GetInputStream(index))
		    using (XmlReader xmlReader = XmlReader.Create(stream, CreateSafeReaderSettings()))
		    {
                var serializer = new XmlSerializer(typeof(FirmwarePackage));

                try
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException, which is turned into InvalidFirmwareException.
                    _package = (FirmwarePackage)serializer.Deserialize(xmlReader);
                }
                catch (InvalidOperationException exception)
                {
                    throw new InvalidFirmwareException(string.Empty, exception);
                }
		    }
		}

		/// <summary>
		/// Checks firmware package format version compatibility
		/// </summary>
		private void CheckPackageFormatVersion(string fileName)
		{
		    //Find package versioning information file     
		    int index = _zipFile.FindEntry(fileName, true);
			if(index == -1)
				throw new InvalidFirmwareException("Unknown firmware package version");

		    FirmwareFormatVersion versionPackage;
		    using (Stream stream = _zipFile.GetInputStream(index))
		    using (XmlReader xmlReader = XmlReader.Create(stream, CreateSafeReaderSettings()))
		    {
                var serializer = new XmlSerializer(typeof(FirmwareFormatVersion));
                try
                {
                    versionPackage = (FirmwareFormatVersion)serializer.Deserialize(xmlReader);
                }
                catch (InvalidOperationException exception)
                {
                    throw new InvalidFirmwareException(string.Empty, exception);
                }
		    }

		    // The comparison ignores case and requires an exact match, so "1" passes and "1.0" or
		    // a missing Version element fails.
		    if(String.Compare(versionPackage.Version, SUPPORTED_FIRMWARE_PACKAGE_VERSION, true) != 0)
			{
				throw new InvalidFirmwareException("Firmware version is not supported");
			}
		}

		/// <summary>
		/// Returns file data
		/// </summary>
		/// <param name="signature">File signature</param>
		/// <returns>File data, null if no file with given signature or the archive lacks its file</returns>
		/// <exception cref="InvalidOperationException">If Close() was already called</exception>
		public byte[] GetFile(string signature)
		{
		    if (_closed)
				throw new InvalidOperationException("Close() was already called");

		    // The _closed check comes first because the archive cannot be read after Close().
		    FirmwareFile file = _package.GetFileBySignature(signature);
		    if (file == null)
		        return null;
		    ZipEntry entry = _zipFile.GetEntry(file.FileName);
		    if (entry == null)
		        return null;
		    using (Stream input = _zipFile.GetInputStream(entry))
		    {
		        using (BinaryReader reader = new BinaryReader(input))
		        {
		            // The cast to int assumes the entry is smaller than 2 GB; ReadBytes returns
		            // fewer bytes if the stream ends early.
		            return reader.ReadBytes((int) entry.Size);
		        }
		    }
		}

		/// <summary>
		/// Returns file information
		/// </summary>
		/// <param name="signature">File signature</param>
		/// <returns>File information, null if no file with given signature</returns>
		public FirmwareFile GetFileInformation(string signature)
		{
			// This reads only the parsed file list, so it still works after Close().
			return _package.GetFileBySignature(signature);
		}

		/// <summary>
		/// Closes file. This method should be called when it is no longer needed. Releases resources
		/// </summary>
		public void Close()
		{
			// Close may be called more than once; the constructor also calls it on failure.
			_closed = true;

			if(_zipFile != null)
			{
				_zipFile.Close();
			}
		}
	}
}
