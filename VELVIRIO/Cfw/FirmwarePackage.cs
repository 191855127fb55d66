using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace VELVIRIO.Cfw
{
	/// <summary>
	/// Firmware package object
	/// </summary>
	[XmlRoot("FirmwarePackage")]
	public class FirmwarePackage
	{
		/// <summary>
		/// Array of files contained within firmware package
		/// </summary>
		[XmlElement("FirmwareFiles", typeof(FirmwareFile[]))]
		public FirmwareFile[] FirmwareFiles;

		/// <summary>
		/// Searches file with given signature and returns its description
		/// </summary>
		/// <param name="signature">File signature</param>
		/// <returns>File object, if found. null otherwise</returns>
		public FirmwareFile GetFileBySignature(string signature)
        {
		    // Throws if the package XML had no FirmwareFiles, because the array is then null.
		    var list = new List<FirmwareFile>(FirmwareFiles);

		    // Signatures are matched ignoring case; on duplicates the first listed file wins, and
		    // no match gives null.
		    return list.Find(f => string.Compare(f.Signature, signature, true) == 0);
		}
	}
}
