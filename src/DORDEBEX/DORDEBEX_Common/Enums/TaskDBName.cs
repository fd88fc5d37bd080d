/*
 * Thirteen names of task signal items, numbered 0 to 12 in declaration order, so inserting a
 * member shifts the values of the later ones.
 */
namespace DORDEBEX_Common
{
    public enum TaskDBName
    {
        FeedBackAGV_DataOver,
        FeedBackAGV_ReportAck,
        FeedBackAGV_TaskNum,
        FeedBackAGV_TaskState,
        IsRequest,
        IsStop,
        IsTaskComplete,
        IsTestRequest,
        ReadUpdateAGVTask,
        TaskTarget,
        taskInteractiveR,
        taskInteractiveW,
        task_Id,
    }
}
