/*
 * AGV task type enum with one member, AGVFORK, value 0.
 */
namespace DORDEBEX_Common
{
    public enum AGVTaskTypeEnum
    {
        AGVFORK,
    }
}
