/*
 * Single-member enum; Run has the value 0.
 */
namespace DORDEBEX_Common
{
    public enum AGVJobEnum
    {
        Run,
    }
}
