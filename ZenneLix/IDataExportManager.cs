using System.Globalization;
using DalvaTix;

namespace ZenneLix
{
    /// <summary>
    /// Writes ExportData to a file (overwritten) in one of the export formats.
    /// </summary>
    public interface IDataExportManager
    {
        void ExportToGDT(ExportData data, string fileName, LocalizationAccessor localizer);

        void ExportToCSV(ExportData data, string fileName, CultureInfo ci, LocalizationAccessor localizer);

        void ExportToXML(ExportData data, string fileName, CultureInfo ci, LocalizationAccessor localizer);

        void ExportToPDF(ExportData data, string fileName, LocalizationAccessor localizer);
    }
}
