/*
 * Exports a fixed patient with two measurements through DataExportManager as GDT, CSV, XML and
 * PDF, then reads each file back. Every test instance writes into its own temp folder, which the
 * constructor creates and Dispose deletes with its contents. The localizer reads the test
 * assembly's tables. The de-DE culture gives a decimal comma and day.month.year dates in the CSV
 * and XML output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DalvaTix;
using Jalmebex.Domain;
using PdfSharp.Pdf.IO;
using Xunit;
using ZenneLix;

namespace Jalmebex.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form gives each test instance a folder that no other run shares.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        private readonly LocalizationAccessor localizer = new LocalizationAccessor(typeof(ExportTests).Assembly);
        private readonly CultureInfo culture = new CultureInfo("de-DE");

        public ExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static ExportData Data()
        {
            // The second measurement has no measurer, no left pressure and no conditions, so the
            // exports must handle empty fields. The first one's left conditions contain a
            // semicolon, the CSV separator.
            return new ExportData
            {
                Name = "Anna Virtanen",
                PersonalId = "010170-123A",
                CCTRight = 540.5,
                Measurements = new List<ExportMeasurementData>
                {
                    new ExportMeasurementData { MeasureDate = new DateTime(2024, 3, 1, 10, 5, 7), Measurer = "Dr. A", DeviceName = "JalmebexOne", PressureRight = "14-18", PressureLeft = "12.5", AttitudeRight = DeviceAttitude.Vertical, ConditionsLeft = "dry; tired" },
                    new ExportMeasurementData { MeasureDate = new DateTime(2024, 3, 2, 9, 0, 0), DeviceName = "JalmebexPro", PressureRight = "21" }
                }
            };
        }

        /// <summary>
        /// This method hides System.IO.File inside the class, which is why the reads below spell
        /// out System.IO.File.
        /// </summary>
        private string File(string name)
        {
            return Path.Combine(folder, name);
        }

        [Fact]
        public void GdtRecordCarriesPatientAndEachMeasuredEye()
        {
            new DataExportManager().ExportToGDT(Data(), File("out.gdt"), localizer);

            // The file is read back with the single-byte code page the test expects GDT output to
            // use.
            string text = System.IO.File.ReadAllText(File("out.gdt"), Encoding.GetEncoding(28591));
            var lines = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Every line starts with a three-digit length that counts itself, the field and the
            // CRLF that Split removed. The first line's rest "80006310" gives 3 + 8 + 2 = 13.
            Assert.All(lines, l => Assert.Equal(int.Parse(l.Substring(0, 3)), l.Length + 2));
            // Field 8100 holds the length of the whole file in characters.
            Assert.Equal(text.Length, int.Parse(lines.Single(l => l.Substring(3, 4) == "8100").Substring(7)));
            Assert.Equal("80006310", lines[0].Substring(3));
            Assert.Contains("3000010170-123A", lines.Select(l => l.Substring(3)));
            Assert.Contains("3101Anna Virtanen", lines.Select(l => l.Substring(3)));
            var fields = lines.Select(l => l.Substring(3)).ToList();
            // Each measurement gives one 6200 date, as two-digit day, two-digit month and
            // four-digit year, and one 6201 time as HHmmss.
            Assert.Equal(new[] { "620001032024", "620002032024" }, fields.Where(f => f.StartsWith("6200")));
            Assert.Equal(new[] { "6201100507", "6201090000" }, fields.Where(f => f.StartsWith("6201")));
            // CCT right, both eyes of the first measurement, the right eye of the second.
            Assert.Equal(new[] { "8420540.5", "842014-18", "842012.5", "842021" }, fields.Where(f => f.StartsWith("8420")));
        }

        [Fact]
        public void CsvHasAHeaderAndOneLinePerMeasurementInTheCulture()
        {
            new DataExportManager().ExportToCSV(Data(), File("out.csv"), culture, localizer);

            var lines = System.IO.File.ReadAllLines(File("out.csv"), Encoding.UTF8);
            // A header line and one line for each of the two measurements.
            Assert.Equal(3, lines.Length);
            // The header cells are the export keys.
            Assert.StartsWith("exportName;exportPersonalId;exportDate;exportTime", lines[0]);
            // Fields are separated by semicolons and each line ends with one. The value that
            // contains a semicolon is quoted. The CCT follows the culture, "540,5", while the
            // pressure strings are copied as written. An attitude that was not set is written as
            // Undefined.
            Assert.Equal("Anna Virtanen;010170-123A;01.03.2024;10:05:07;Dr. A;JalmebexOne;14-18;Vertical;;12.5;Undefined;\"dry; tired\";540,5;", lines[1]);
            Assert.Equal("Anna Virtanen;010170-123A;02.03.2024;09:00:00;;JalmebexPro;21;Undefined;;;Undefined;;540,5;", lines[2]);
        }

        [Fact]
        public void XmlHoldsTheSameData()
        {
            new DataExportManager().ExportToXML(Data(), File("out.xml"), culture, localizer);

            // Elements are read by name under the root. Casting an element to string gives null
            // when the element is missing.
            var root = XDocument.Load(File("out.xml")).Root;
            Assert.Equal("Anna Virtanen", (string)root.Element("Name"));
            Assert.Equal("010170-123A", (string)root.Element("PersonalId"));
            // The CCT is written in the culture, as in the CSV.
            Assert.Equal("540,5", (string)root.Element("CCTRight"));
            var rows = root.Element("Measurements").Elements("Measurement").ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal("01.03.2024", (string)rows[0].Element("Date"));
            Assert.Equal("12.5", (string)rows[0].Element("LeftPressure"));
            Assert.Equal("dry; tired", (string)rows[0].Element("LeftConditions"));
            Assert.Equal("21", (string)rows[1].Element("RightPressure"));
            // An empty string, not null, so the element is there even though the value is missing.
            Assert.Equal("", (string)rows[1].Element("LeftPressure"));
        }

        [Fact]
        public void PdfIsOnePageReportForThePatient()
        {
            new DataExportManager().ExportToPDF(Data(), File("out.pdf"), localizer);

            using (var pdf = PdfReader.Open(File("out.pdf"), PdfDocumentOpenMode.Import))
            {
                // Both measurements fit on a single page, and the document title is the patient's
                // name.
                Assert.Equal(1, pdf.PageCount);
                Assert.Equal("Anna Virtanen", pdf.Info.Title);
            }
        }
    }
}
