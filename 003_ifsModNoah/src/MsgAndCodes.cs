namespace ifsModNoah
{
    /// <summary>
    /// Return codes of the entry points besides 0 (success) and -1 (an exception, its message in
    /// getLastError).
    /// </summary>
    public enum MsgAndCodes
    {
        NOT_INITIALIZED = 1,
        NOT_CONNECTED,
        NOAH_VERSION,
        NOAH_NOT_RESPONSE,
        NO_CURRENT_PATIENT,
        NO_CURRENT_SESSION,
        NO_CURRENT_ACTION,
        NO_ACTION_PRIVATE_DATA,
        AUDIOGRAM_NOT_FOUND,
        AUDIOGRAMS_NOT_FOUND,
        BAD_XML,
        WRITE_TO_NOAH,
        BIG_SELECTION_BLOB,
        BIG_FITTING_DATA,
        NOAH_SWITCH_PATIENT_CANCELED,
        LAUNCH_READ_WRITE,
        LAUNCH_PRINT
    }

    /// <summary>
    /// Noah's notifications as the event codes handed on to the host.
    /// </summary>
    public enum IFS_PVT_EVENT_HANDLER
    {
        NOTIFICATION_ACTIONS = 1,
        NOTIFICATION_SESSIONS,
        NOTIFICATION_NOTIFYCLOSE,
        NOTIFICATION_LAUNCH,
        NOTIFICATION_LOST,
        NOTIFICATION_NEWPATIENT,
        NOTIFICATION_PATIENT,
        NOTIFICATION_PATIENTS,
        NOTIFICATION_SETTINGSCHANGED
    }

    /// <summary>
    /// The Noah data type codes of the actions this module reads and writes.
    /// </summary>
    public enum DataTypeCodes
    {
        AUDIOGRAMMA = 1,
        SELECTION_OF_LEFT_DEVICE = 11,
        SELECTION_OF_RIGHT_DEVICE = 12,
        FITTING_LEFT_DATA = 13,
        FITTING_RIGHT_DATA = 14
    }
}
