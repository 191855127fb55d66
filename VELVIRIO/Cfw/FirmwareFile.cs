using System;
using System.IO;
using System.Xml.Serialization;

namespace VELVIRIO.Cfw
{
	/// <summary>
	/// Firmware package file
	/// </summary>
    public class FirmwareFile
    {
		/// <summary>
		/// File signature
		/// </summary>
		[XmlElement]
		public string Signature;

		/// <summary>
		/// File name within package
		/// </summary>
		[XmlElement]
		public string FileName;

		/// <summary>
		/// File version
		/// </summary>
		[XmlElement]
		public string Version;
	}
}
