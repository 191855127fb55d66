/*
 * Looks up localized strings by name through a ResourceManager bound to this class's embedded
 * resources, using the current UI culture.
 */
using System.Resources;

namespace VELVIRIO.VELVIRIOApp.Properties
{
    /// <summary>
    /// The program's strings, from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Resources));

        internal static string ErrorNoVersion
        {
            get { return ResourceManager.GetString("ErrorNoVersion"); }
        }
    }
}
