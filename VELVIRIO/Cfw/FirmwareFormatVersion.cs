using System;
using System.Xml.Serialization;

namespace VELVIRIO.Cfw
{
	/// <summary>
	/// Firmware package format version
	/// </summary>
	[XmlRoot("FirmwareFormatVersion")]
	public class FirmwareFormatVersion
	{
        /// <summary>
        /// Version of the firmware package format
        /// </summary>
		[XmlElement]
		public string Version;
	}
}
