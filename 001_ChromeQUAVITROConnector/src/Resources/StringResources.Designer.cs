namespace ChromeQUAVITROConnector.Resources
{
    /// <summary>
    /// Strongly typed access to StringResources.resx.
    /// </summary>
    internal class StringResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("ChromeQUAVITROConnector.Resources.StringResources", typeof(StringResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// A small HTML page in base64, shown by the signing form.
        /// </summary>
        internal static string DataHtmlB64
        {
            get { return ResourceManager.GetString("DataHtmlB64"); }
        }
    }
}
