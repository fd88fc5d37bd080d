using System;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 设备信息，同时是该设备调度任务的配置
    /// </summary>
    public class dt_equipmentinfo
    {
        public int id { get; set; }
        public string equipment_name { get; set; }
        public string equipment_type { get; set; }
        /// <summary>
        /// EquipmentState：Normal 启用，Stop 停用
        /// </summary>
        public string equipment_state { get; set; }
        /// <summary>
        /// 任务类的程序集与完整类名，如 TORVOBEX 与 TORVOBEX.AGVJob
        /// </summary>
        public string job_assemblyname { get; set; }
        public string job_classname { get; set; }
        /// <summary>
        /// 1:按 job_intervalsecond 的简单触发器，其它:按 job_cron
        /// </summary>
        public int job_triggertype { get; set; }
        public int job_intervalsecond { get; set; }
        public int job_cycleruntimes { get; set; }
        public string job_cron { get; set; }
        public DateTime? job_begintime { get; set; }
        public DateTime? job_endtime { get; set; }
    }
}
