/*
 * AGV task type with one member, TaskType_Outbound, value 0.
 */
namespace DORDEBEX_Common
{
    public enum TaskAGVTypeEnum
    {
        TaskType_Outbound,
    }
}
