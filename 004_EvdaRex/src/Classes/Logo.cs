namespace EvdaRex.Classes
{
    /// <summary>
    /// One picture to stamp on a PDF, at the middle of one edge of the page.
    /// </summary>
    public class Logo
    {
        public enum Position
        {
            Top,
            Bottom,
            Left,
            Right
        }

        public string PdfFile { get; set; }
        public string ImageFile { get; set; }
        public Position LogoPosition { get; set; }

        public Logo(string PdfFile, string ImageFile, Position LogoPosition)
        {
            this.PdfFile = PdfFile;
            this.ImageFile = ImageFile;
            this.LogoPosition = LogoPosition;
        }
    }
}
