/*
 * Snapshot of one scheduled job's status: job and trigger keys with their groups, the trigger
 * status text, and the PLC connection both as text and as a flag.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 调度任务状态
    /// </summary>
    public class TaskInfoDto
    {
        public string JobId { get; set; }
        public string JobGroup { get; set; }
        public string TriggerId { get; set; }
        public string TriggerGroup { get; set; }
        public string TriggerStatus { get; set; }
        public string PLCConnetState { get; set; }
        public bool IsConnected { get; set; }
    }
}
