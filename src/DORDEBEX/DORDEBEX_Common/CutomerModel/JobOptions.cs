/*
 * Holds one scheduled job's settings, with names that match the VV_Dispatch view columns, plus the
 * PLC client object a job is given and a text field for its connection state.
 */
using System;

namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 调度任务配置，来自 VV_Dispatch
    /// </summary>
    public class JobOptions
    {
        public string JobName { get; set; }
        public string JobGroup { get; set; }
        /// <summary>
        /// 任务类所在程序集与类名，反射创建任务
        /// </summary>
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string Cron { get; set; }
        /// <summary>
        /// 1:简单触发器，其它:Cron 触发器
        /// </summary>
        public int TriggerType { get; set; }
        /// <summary>
        /// Period in seconds between fires for the simple trigger, which is chosen when TriggerType
        /// is 1.
        /// </summary>
        public int IntervalSecond { get; set; }
        public int CycleRunTimes { get; set; }
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 任务使用的 PLC 客户端
        /// </summary>
        public object JobParams { get; set; }
        public string PLCConnectState { get; set; }
    }
}
