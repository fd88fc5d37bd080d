/*
 * Task type enum with one member, TaskType_Outbound, value 0.
 */
namespace DORDEBEX_Common
{
    public enum TaskTypeEnum
    {
        TaskType_Outbound,
    }
}
