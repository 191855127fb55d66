using System.Configuration;

namespace VELVIRIO.VELVIRIOApp.Properties
{
    /// <summary>
    /// Application settings, read from app.config: the names of the files inside a firmware
    /// package.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// The package list inside a .cfw or .dfw zip.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("FirmwarePackage.xml")]
        public string FirmwarePackegeFileName
        {
            get { return (string)this["FirmwarePackegeFileName"]; }
        }

        /// <summary>
        /// The format-version file inside a .cfw or .dfw zip.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("FirmwareFormatVersion.xml")]
        public string FirmwarePackageVersionFileName
        {
            get { return (string)this["FirmwarePackageVersionFileName"]; }
        }
    }
}
