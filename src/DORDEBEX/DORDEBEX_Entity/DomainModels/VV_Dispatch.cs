/*
 * Job settings read from a view. VOLContext maps it with HasNoKey and ToView, so it is read-only
 * through the context. Enable is text here, while the trigger fields are integers.
 */
using System;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 调度视图，基于 dt_equipmentinfo
    /// </summary>
    public class VV_Dispatch
    {
        public string JobName { get; set; }
        public string JobGroup { get; set; }
        public string Enable { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public int TriggerType { get; set; }
        public int IntervalSecond { get; set; }
        public int CycleRunTimes { get; set; }
        public string Cron { get; set; }
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
