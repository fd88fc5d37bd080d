/*
 * Order level enum whose single member, Level3, is set explicitly to 3.
 */
namespace DORDEBEX_Common
{
    public enum OrderLevelEnum
    {
        Level3 = 3,
    }
}
