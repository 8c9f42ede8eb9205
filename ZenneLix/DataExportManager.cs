/*
 * Each public method turns one ExportData into one file. The patient's name, id and CCT values
 * appear once per file, or on every CSV row, and Measurements follow in list order. Shared helpers
 * do the small work: Number blanks a zero, Label falls back to the key, GdtLine frames one field
 * and CsvField quotes. GDT dates and CCT values use the invariant culture, CSV and XML the given
 * one, and PDF the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DalvaTix;
using log4net;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ZenneLix
{
    /// <summary>
    /// Writes ExportData as GDT (result record 6310), CSV, XML or PDF. Every file is overwritten.
    /// A CCT value of 0 counts as unset; an empty or null pressure counts as an unmeasured eye.
    /// </summary>
    public class DataExportManager : IDataExportManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DataExportManager));

        // Localization keys of the CSV columns and PDF labels, in CSV column order.
        private static readonly string[] columnKeys = new[]
        {
            "exportName", "exportPersonalId", "exportDate", "exportTime", "exportMeasurer", "exportDevice",
            "exportRightPressure", "exportRightAttitude", "exportRightConditions",
            "exportLeftPressure", "exportLeftAttitude", "exportLeftConditions",
            "exportCCTRight", "exportCCTLeft"
        };

        public void ExportToGDT(ExportData data, string fileName, LocalizationAccessor localizer)
        {
            _log.Info("Exporting GDT: " + fileName);
            // The body is gathered first; the 8000 and 8100 lines are added last because 8100
            // holds the byte length of the whole record.
            List<string> lines = new List<string>();
            lines.Add(GdtLine("9218", "02.10"));
            lines.Add(GdtLine("3000", data.PersonalId));
            lines.Add(GdtLine("3101", data.Name));
            AddGdtTest(lines, "CCT", "CCT right", Number(data.CCTRight, CultureInfo.InvariantCulture), "\u00b5m");
            AddGdtTest(lines, "CCT", "CCT left", Number(data.CCTLeft, CultureInfo.InvariantCulture), "\u00b5m");
            foreach (ExportMeasurementData m in data.Measurements)
            {
                // Date and time lines are written for every measurement, even one whose pressures
                // are both empty and so get no test block.
                lines.Add(GdtLine("6200", m.MeasureDate.ToString("ddMMyyyy", CultureInfo.InvariantCulture)));
                lines.Add(GdtLine("6201", m.MeasureDate.ToString("HHmmss", CultureInfo.InvariantCulture)));
                AddGdtTest(lines, m.DeviceName, "IOP right", m.PressureRight, "mmHg");
                AddGdtTest(lines, m.DeviceName, "IOP left", m.PressureLeft, "mmHg");
            }

            // The record length counts every line of the record, the 8100 line itself included
            // (3 + 4 + 5 digits + CR LF = 14 bytes). ISO-8859-1 has one byte per character.
            int length = 14 + GdtLine("8000", "6310").Length + lines.Sum(l => l.Length);
            // Both inserts go to index 0, so 8000 is inserted second to end up first, ahead of
            // 8100.
            lines.Insert(0, GdtLine("8100", length.ToString("D5", CultureInfo.InvariantCulture)));
            lines.Insert(0, GdtLine("8000", "6310"));
            File.WriteAllText(fileName, string.Concat(lines), Encoding.GetEncoding(28591));
        }

        public void ExportToCSV(ExportData data, string fileName, CultureInfo ci, LocalizationAccessor localizer)
        {
            _log.Info("Exporting CSV: " + fileName);
            // The culture's list separator is used, such as a comma for en-US or a semicolon for
            // de-DE, and CsvField quotes any field containing it.
            string separator = ci.TextInfo.ListSeparator;
            StringBuilder csv = new StringBuilder();
            csv.Append(CsvLine(columnKeys.Select(key => Label(localizer, key)), separator));
            foreach (ExportMeasurementData m in data.Measurements)
            {
                // Fourteen values, matching the fourteen header keys; name, id and CCT repeat on
                // each row, and no measurements leaves only the header.
                csv.Append(CsvLine(new[]
                {
                    data.Name, data.PersonalId, m.MeasureDate.ToString("d", ci), m.MeasureDate.ToString("T", ci),
                    m.Measurer, m.DeviceName,
                    m.PressureRight, m.AttitudeRight.ToString(), m.ConditionsRight,
                    m.PressureLeft, m.AttitudeLeft.ToString(), m.ConditionsLeft,
                    Number(data.CCTRight, ci), Number(data.CCTLeft, ci)
                }, separator));
            }
            File.WriteAllText(fileName, csv.ToString(), Encoding.UTF8);
        }

        public void ExportToXML(ExportData data, string fileName, CultureInfo ci, LocalizationAccessor localizer)
        {
            _log.Info("Exporting XML: " + fileName);
            XElement measurements = new XElement("Measurements");
            foreach (ExportMeasurementData m in data.Measurements)
            {
                measurements.Add(new XElement("Measurement",
                    new XElement("Date", m.MeasureDate.ToString("d", ci)),
                    new XElement("Time", m.MeasureDate.ToString("T", ci)),
                    new XElement("Measurer", m.Measurer ?? ""),
                    new XElement("Device", m.DeviceName ?? ""),
                    new XElement("RightPressure", m.PressureRight ?? ""),
                    new XElement("RightAttitude", m.AttitudeRight.ToString()),
                    new XElement("RightConditions", m.ConditionsRight ?? ""),
                    new XElement("LeftPressure", m.PressureLeft ?? ""),
                    new XElement("LeftAttitude", m.AttitudeLeft.ToString()),
                    new XElement("LeftConditions", m.ConditionsLeft ?? "")));
            }
            // A CCT value of 0 gives an empty element, not a missing one.
            XDocument doc = new XDocument(new XElement("ExportData",
                new XElement("Name", data.Name ?? ""),
                new XElement("PersonalId", data.PersonalId ?? ""),
                new XElement("CCTRight", Number(data.CCTRight, ci)),
                new XElement("CCTLeft", Number(data.CCTLeft, ci)),
                measurements));
            doc.Save(fileName);
        }

        public void ExportToPDF(ExportData data, string fileName, LocalizationAccessor localizer)
        {
            _log.Info("Exporting PDF: " + fileName);
            // Set only when no resolver exists, so one installed elsewhere in the process is kept;
            // this one is created at most once.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new ExportFontResolver();
            }
            CultureInfo ci = CultureInfo.CurrentCulture;
            XFont titleFont = new XFont("Export", 14, XFontStyleEx.Bold);
            XFont headFont = new XFont("Export", 8, XFontStyleEx.Bold);
            XFont font = new XFont("Export", 8, XFontStyleEx.Regular);
            // Date, time, measurer, device, then right and left pressure, attitude and notes.
            int[] columns = new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
            // Points, paired by position with the columns; they sum to 744, within the 762 between
            // the 40-point margins of the 842-point page.
            double[] widths = new double[] { 60, 55, 75, 60, 82, 74, 91, 82, 74, 91 };
            const double margin = 40;
            const double rowHeight = 14;

            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = data.Name;
                PdfPage page = null;
                XGraphics gfx = null;
                double y = 0;
                // Row -1 only ensures the first page and its header exist, so an empty
                // Measurements list still yields one page with title and header.
                for (int row = -1; row < data.Measurements.Count; row++)
                {
                    // A page is added when the next row would pass 555 (595 minus 40). First page
                    // with a CCT line: the title moves y from 54 to 74, the CCT line to 94 and the
                    // header to 112, leaving room for 31 rows. Later pages start their rows at 72
                    // and hold 34.
                    if (page == null || y + rowHeight > page.Height.Point - margin)
                    {
                        // A4 landscape; the header row is repeated on each page.
                        page = document.AddPage();
                        page.Width = XUnit.FromPoint(842);
                        page.Height = XUnit.FromPoint(595);
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin + 14;
                        // Only the first page gets the title and CCT line.
                        if (document.PageCount == 1)
                        {
                            gfx.DrawString(data.Name + " (" + data.PersonalId + ")", titleFont, XBrushes.Black, margin, y);
                            y += 20;
                            string cct = "";
                            // Each side is shown only when non-zero; Trim removes the trailing
                            // spaces when the left value is absent.
                            if (data.CCTRight != 0)
                            {
                                cct += Label(localizer, "exportCCTRight") + ": " + Number(data.CCTRight, ci) + "   ";
                            }
                            if (data.CCTLeft != 0)
                            {
                                cct += Label(localizer, "exportCCTLeft") + ": " + Number(data.CCTLeft, ci);
                            }
                            if (cct.Length > 0)
                            {
                                gfx.DrawString(cct.Trim(), font, XBrushes.Black, margin, y);
                                y += 20;
                            }
                        }
                        DrawRow(gfx, columns.Select(c => Label(localizer, columnKeys[c])).ToArray(), widths, headFont, margin, y);
                        gfx.DrawLine(XPens.Black, margin, y + 4, margin + widths.Sum(), y + 4);
                        y += rowHeight + 4;
                    }
                    if (row < 0)
                    {
                        continue;
                    }
                    ExportMeasurementData m = data.Measurements[row];
                    DrawRow(gfx, new[]
                    {
                        m.MeasureDate.ToString("d", ci), m.MeasureDate.ToString("T", ci), m.Measurer, m.DeviceName,
                        m.PressureRight, m.AttitudeRight.ToString(), m.ConditionsRight,
                        m.PressureLeft, m.AttitudeLeft.ToString(), m.ConditionsLeft
                    }, widths, font, margin, y);
                    y += rowHeight;
                }
                document.Save(fileName);
            }
        }

        /// <summary>
        /// Draws cells from x, advancing by each width in turn; more cells than widths throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void DrawRow(XGraphics gfx, string[] cells, double[] widths, XFont font, double x, double y)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                // Line breaks become spaces; text that does not fit its column is cut.
                string text = (cells[i] ?? "").Replace("\r", "").Replace('\n', ' ');
                // Characters drop from the end one at a time until the text fits its width less 4
                // points, so a 91-point column keeps at most 87 points of text.
                while (text.Length > 0 && gfx.MeasureString(text, font).Width > widths[i] - 4)
                {
                    text = text.Substring(0, text.Length - 1);
                }
                gfx.DrawString(text, font, XBrushes.Black, x, y);
                x += widths[i];
            }
        }

        private static string Label(LocalizationAccessor localizer, string key)
        {
            // A null from the localizer shows the key itself, such as exportDate, instead of an
            // empty label.
            return localizer[key] ?? key;
        }

        private static string Number(double value, CultureInfo ci)
        {
            // Zero means unset and gives an empty string; other values follow the culture, so
            // 540.5 reads 540,5 under de-DE.
            return value == 0 ? "" : value.ToString(ci);
        }

        private static string GdtLine(string field, string content)
        {
            // Length = 3 length digits + 4 field digits + content + CR LF.
            content = content ?? "";
            // Example: content 6310 gives 013 + 8000 + 6310 + CR LF, 13 characters; null content
            // counts as empty and gives length 009.
            return (content.Length + 9).ToString("D3", CultureInfo.InvariantCulture) + field + content + "\r\n";
        }

        private static void AddGdtTest(List<string> lines, string testId, string testName, string value, string unit)
        {
            // An empty value leaves out all four lines together, never a test without a result.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            lines.Add(GdtLine("8410", testId));
            lines.Add(GdtLine("8411", testName));
            lines.Add(GdtLine("8420", value));
            lines.Add(GdtLine("8421", unit));
        }

        private static string CsvLine(IEnumerable<string> fields, string separator)
        {
            // Null fields become empty, and every line, the last included, ends with CR LF.
            return string.Join(separator, fields.Select(f => CsvField(f ?? "", separator))) + "\r\n";
        }

        private static string CsvField(string field, string separator)
        {
            // Quoted only when needed, with inner quotes doubled: a"b becomes "a""b".
            if (field.Contains(separator) || field.Contains("\"") || field.Contains("\r") || field.Contains("\n"))
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }

        /// <summary>
        /// PDFsharp's core build has no font access of its own: Arial from the Windows font folder on
        /// Windows, DejaVu Sans (Debian package fonts-dejavu-core) elsewhere.
        /// </summary>
        private class ExportFontResolver : IFontResolver
        {
            /// <summary>
            /// Every family resolves by weight alone to the face Bold or Regular; italic is
            /// ignored.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "Bold" : "Regular");
            }

            public byte[] GetFont(string faceName)
            {
                bool bold = faceName == "Bold";
                string file;
                // Other platforms read fixed DejaVu paths; a missing font file makes ReadAllBytes
                // throw, and the PDF export fails.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), bold ? "arialbd.ttf" : "arial.ttf");
                }
                else
                {
                    file = bold ? "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf" : "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
                }
                return File.ReadAllBytes(file);
            }
        }
    }
}
