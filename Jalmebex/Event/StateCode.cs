/*
 * Lists the states raised through StateEventControl as a plain enum numbered from 0 in declaration
 * order. Inserting a name therefore renumbers every later one wherever a code is kept as a number.
 */
namespace Jalmebex.Event
{
    /// <summary>
    /// The program states announced through StateEventControl. A listener hears a state only
    /// under the name its raiser uses.
    /// </summary>
    public enum StateCode
    {
        /// <summary>
        /// As value 0, this is what default(StateCode) and any unset StateCode field read as.
        /// </summary>
        Change_to_viewmode,
        DeviceDataSaved,
        EndBorrowingTabShowing,
        HideDeviceDataModifyPanel,
        JalmebexUpdateDownloaded,
        JalmebexUpdateDownloadFailed,
        LanguageChanged,
        LIST_OF_CHANGES,
        MeasurementsUnselected,
        MEASUREMENT_OPEN_IN_VIEW,
        ModelSaved,
        NewPatientAdded,
        PatientChanged,
        PatientRemoved,
        RegistrationCheckFailed,
        RegistrationFailed,
        ShowDeviceDataModifyPanel,
        StartBorrowingTabShowing,
        STATE_INITIALIZATION,
        TonometerAllMeasurementsLoaded,
        TonometerConnected,
        TonometerDataIsShown,
        TonometerDisconnected,
        TonometerMalfunctioned,
        TonometerMeasurementLoaded,
        TonometerMeasurementsCopied,
        TonometerMeasurementsCopiedDebug,
        TonometerMeasurementsErased,
        TonometerMeasurementsLoadedDebug,
        TonometerNotRegistered,
        TonometerReadyForUpdate,
        TonometerRegistered,
        TonometerUpdateCompleted,
        TonometerUpdateFailed,
        /// <summary>
        /// A separate value from TonometerMeasurementsCopied; a handler that tests one is not told
        /// of the other.
        /// </summary>
        TONO_MEASUREMENTS_COPIED,
        TooManyMeasurementsInConnectedDevice,
        UserSwitched
    }
}
