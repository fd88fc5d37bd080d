/*
 * Task number type whose single member, KH, is set explicitly to 1.
 */
namespace DORDEBEX_Common
{
    public enum TaskNumberType
    {
        KH = 1,
    }
}
