/*
 * Enumerates external patient actions; None, value zero, is the default.
 */
namespace ZenneLix
{
    public enum ExternalPatientActionType
    {
        None = 0,
        Overwrite = 1,
        ChangeId = 2,
        Quit = 3
    }
}
