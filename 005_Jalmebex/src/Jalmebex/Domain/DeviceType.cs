namespace Jalmebex.Domain
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their stored numbers.
    /// </summary>
    public enum DeviceType
    {
        None = 0,
        JalmebexOne = 1,
        JalmebexPro = 2,
        Nct = 3,
        Gat = 4,
        Jalmebex = 5,
        JalmebexHome = 6,
    }
}
