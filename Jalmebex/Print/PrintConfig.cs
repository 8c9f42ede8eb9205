/*
 * Holds the print settings that Printer applies to a print ticket: a name, a copy count, a media
 * size and an orientation. The defaults are ISO A4 in landscape, and A4ReportConfig is a one-copy
 * preset named Report.
 */
using System;
using System.Windows;
using System.Printing;

namespace Jalmebex.Print
{
    public class PrintConfig
    {
        /// <summary>
        /// The size is in centimetres, not WPF units; Printer reads PageSize only when SizeName is
        /// Unknown.
        /// </summary>
        public static Size A4 = new Size(21, 29.7);

        public string Name { get; set; }
        public int PrintCount { get; set; }
        public PageMediaSizeName SizeName { get; set; }
        public Size PageSize { get; set; }
        public PageOrientation Orientation { get; set; }

        public PrintConfig(String name, int printCount)
        {
            Name = name;
            PrintCount = printCount;

            PageSize = A4;
            SizeName = PageMediaSizeName.ISOA4;
            Orientation = PageOrientation.Landscape;
        }

        /// <summary>
        /// LengthConverter parses strings such as "21cm" into device-independent units of 1/96
        /// inch, so "21cm" becomes about 793.7.
        /// </summary>
        protected static Size CreateSize(String w, String h)
        {
            var converter = new LengthConverter();
            var width = (double)converter.ConvertFrom(w);
            var height = (double)converter.ConvertFrom(h);
            return new Size(width, height);
        }
    }

    public class A4ReportConfig : PrintConfig
    {
        public A4ReportConfig() : base ("Report", 1)
        { }
    }
}
