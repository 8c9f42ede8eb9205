/*
 * Merges the measurements loaded from an import file into a copy of the current list and returns
 * that copy, so the passed list is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using ZenneLix;

namespace Jalmebex.Domain
{
    /// <summary>
    /// Imports data from external files
    /// 
    /// Imports currently only files of one person
    /// </summary>
    public class MeasurementImporter
    {
        #region Methods

        public static List<Measurement> CombineImportWithExistingList(List<Measurement> currentMeasurements, string importFileName)
        {
            List<Measurement> mutCurrent = new List<Measurement>(currentMeasurements);
            List<Measurement> imported = Session.Instance.Persistence.LoadMeasurements(importFileName);

            foreach (Measurement importedMeasurement in imported)
            {
                // Contains uses Measurement.Equals, which matches on DeviceInstance and
                // TimeOfMeasurement, or on Id when either DeviceInstance is null. The check runs
                // against the original list, so repeats inside the file are each added.
                if (!currentMeasurements.Contains(importedMeasurement))
                {
                    if (Session.Instance.Model.IsProLicense)
                    {
                        importedMeasurement.ConvertToExactMeasurement();
                    }
                    mutCurrent.Add(importedMeasurement);
                }
            }
            return mutCurrent;
        }

        #endregion
    }
}
