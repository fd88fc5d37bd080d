/*
 * Task type with one member, TaskType_Outbound, value 0.
 */
namespace DORDEBEX_Common
{
    public enum TaskType
    {
        TaskType_Outbound,
    }
}
