/*
 * Plain data types for a logo insertion job, with no logic beyond the settings constructor. One
 * type is a width and height pair. The other carries the source and target file paths, a logo
 * count, two page placement flags and the list of logos to place.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using iTextSharp.text.xml.xmp;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Declared in EvdaRex.Classes, so inside this namespace the name Size means this class and not
    /// System.Drawing.Size from the using directive.
    /// </summary>
    public class Size
    {
        private float _width;

        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private float _height;

        public float Height
        {
            get { return _height; }
            set { _height = value; }
        }
    }

    public class LogoInsertSettings
    {
        string _sourceFile;

        public string SourceFile
        {
            get { return _sourceFile; }
            set { _sourceFile = value; }
        }

        string _targetFile;

        public string TargetFile
        {
            get { return _targetFile; }
            set { _targetFile = value; }
        }

        int _numberOfLogos;

        public int NumberOfLogos
        {
            get { return _numberOfLogos; }
            set { _numberOfLogos = value; }
        }

        /// <summary>
        /// Both page flags are stored exactly as given; this class does nothing to reconcile them
        /// if both are true.
        /// </summary>
        bool _repeatOnEveryPage;

        public bool RepeatOnEveryPage
        {
            get { return _repeatOnEveryPage; }
            set { _repeatOnEveryPage = value; }
        }

        bool _firstPageOnly;

        public bool FirstPageOnly
        {
            get { return _firstPageOnly; }
            set { _firstPageOnly = value; }
        }

        List<Logo> _logos;

        public List<Logo> Logos
        {
            get { return _logos; }
            set { _logos = value; }
        }

        public LogoInsertSettings(
            string SourceFile,
            string TargetFile,
            int NumberOfLogos,
            bool RepeatOnEveryPage,
            bool FirstPageOnly)
        {
            this.SourceFile = SourceFile;
            this.TargetFile = TargetFile;
            this.NumberOfLogos = NumberOfLogos;
            this.RepeatOnEveryPage = RepeatOnEveryPage;
            this.FirstPageOnly = FirstPageOnly;
            // NumberOfLogos only sets the list's capacity: the list starts empty, a negative count
            // throws ArgumentOutOfRangeException, and the count is not tied to Logos.Count
            // afterwards.
            this.Logos = new List<Logo>(this.NumberOfLogos);
        }
    }
}
