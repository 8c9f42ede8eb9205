/*
 * Lists device models as explicitly numbered values, with None as zero.
 */
namespace Jalmebex.Domain
{
    public enum DeviceType
    {
        None = 0,
        JalmebexOne = 1,
        JalmebexPro = 2,
        Nct = 3,
        Gat = 4,
        Jalmebex = 5,
        JalmebexHome = 6,
        COMPETE = 7,
        COMPETE_NA = 8,
        DI_600 = 9,
        LRK_01 = 10,
        LRK_02 = 11,
        TABLET_PC = 12,
        COMBINED = 13,
        HOME2 = 14,
        H2 = 15,
        HOME2CLOUD = 16,
        /// <summary>
        /// Explicit values jump from 16 to 20, so no member has the numbers 17 through 19.
        /// </summary>
        TA01i = 20,
    }
}
