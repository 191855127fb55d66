/*
 * Holds three file names that are given to the constructor and then read through properties; after
 * construction only the version file name can be replaced, because its setter is public while the
 * other two setters are private.
 */
namespace VELVIRIO.Cfw
{
    public class ZipFileInfo
    {
        private string _fileName;
        private string _packageInfoFileName;
        private string _versionFileName;

        /// <summary>
        /// Stores the arguments without any checks, so null or empty names are kept as given.
        /// </summary>
        public ZipFileInfo(string fileName, string packageInfoFileName, string versionFileName)
        {
            this.FileName = fileName;
            this.PackageInfoFileName = packageInfoFileName;
            this.VersionFileName = versionFileName;
        }

        public string FileName
        {
            get => this._fileName;
            private set => this._fileName = value;
        }

        public string PackageInfoFileName
        {
            get => this._packageInfoFileName;
            private set => this._packageInfoFileName = value;
        }

        public string VersionFileName
        {
            get => this._versionFileName;
            set => this._versionFileName = value;
        }
    }
}
