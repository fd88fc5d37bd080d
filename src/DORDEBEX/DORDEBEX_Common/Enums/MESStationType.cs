/*
 * MES station type; MESAPIInvoke.PreTask sends the member's name as text, not its number.
 */
namespace DORDEBEX_Common
{
    public enum MESStationType
    {
        PreProOutPreTask,
    }
}
