namespace WelneLix.Properties
{
    using System.Globalization;
    using System.Resources;
    using System.Text;

    /// <summary>
    /// Reads Properties/Resources.resx: the package descriptors of the mail-directory outputs,
    /// the name of their path file and the program that opens it.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("WelneLix.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Archive => ResourceManager.GetString("Archive", Culture);

        internal static byte[] Info => Encoding.UTF8.GetBytes(ResourceManager.GetString("Info", Culture));

        internal static byte[] PkgInfo => Encoding.ASCII.GetBytes(ResourceManager.GetString("PkgInfo", Culture));

        internal static string PDFPathCfgFile => ResourceManager.GetString("PDFPathCfgFile", Culture);

        internal static string TextEditor => ResourceManager.GetString("TextEditor", Culture);
    }
}
