/*
 * History row for an AGV task. It has an integer key of its own, then the task's Guid and each
 * column of dt_agvtask, plus an operation type text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// AGV任务历史
    /// </summary>
    public class dt_agvtask_hty
    {
        [Key]
        public int id { get; set; }
        /// <summary>
        /// The model does not make this column unique, so one task can leave several history rows.
        /// </summary>
        public Guid agv_id { get; set; }
        public string agv_tasknum { get; set; }
        public string agv_tasktype { get; set; }
        public string agv_taskstate { get; set; }
        public string agv_code { get; set; }
        public string agv_fromaddress { get; set; }
        public string agv_toaddress { get; set; }
        public string agv_materbarcode { get; set; }
        public string agv_materielid { get; set; }
        public string agv_barcode { get; set; }
        public int agv_qty { get; set; }
        public int agv_grade { get; set; }
        public int agv_worktype { get; set; }
        public string agv_userid { get; set; }
        public string agv_remark { get; set; }
        public DateTime agv_createtime { get; set; }
        public DateTime? agv_realesstime { get; set; }
        public DateTime? agv_finishedtime { get; set; }
        public string agv_operatetype { get; set; }
    }
}
