namespace ChromeQUAVITROConnector.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (the pictures the forms load).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("ChromeQUAVITROConnector.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap ic_certif_24
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ic_certif_24", resourceCulture))); }
        }
    }
}
