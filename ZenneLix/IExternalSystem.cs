using System.Globalization;
using DalvaTix;

namespace ZenneLix
{
    /// <summary>
    /// A system that started the program for one patient and takes its results back.
    /// </summary>
    public interface IExternalSystem
    {
        bool AllowGUIPatientSelection { get; }
        bool AllowGUIConfigurationTab { get; }
        bool ForcePatientMatching { get; }

        void Configure(string[] commandLineArgs);
        void ProcessPatientMatching(ExternalPatientActionType action, PatientMatchingExtraData extraData);
        void ExportData(ExportData data, CultureInfo ci, LocalizationAccessor localizer);
    }

    public class PatientMatchingExtraData
    {
        public string NewPersonalIdForChangeId { get; set; }
    }
}
