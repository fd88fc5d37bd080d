using System;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_agvtask_htyRepository : RepositoryBase<dt_agvtask_hty>, Idt_agvtask_htyRepository
    {
        public dt_agvtask_htyRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_agvtask_htyRepository Instance => new dt_agvtask_htyRepository(new VOLContext());

        /// <summary>
        /// 任务转入历史，operateType 为操作类型（OperateType）
        /// </summary>
        public int AddTaskHistory(dt_agvtask task, string operateType)
        {
            return Add(new dt_agvtask_hty
            {
                agv_id = task.agv_id,
                agv_tasknum = task.agv_tasknum,
                agv_tasktype = task.agv_tasktype,
                agv_taskstate = task.agv_taskstate,
                agv_code = task.agv_code,
                agv_fromaddress = task.agv_fromaddress,
                agv_toaddress = task.agv_toaddress,
                agv_materbarcode = task.agv_materbarcode,
                agv_materielid = task.agv_materielid,
                agv_barcode = task.agv_barcode,
                agv_qty = task.agv_qty,
                agv_grade = task.agv_grade,
                agv_worktype = task.agv_worktype,
                agv_userid = task.agv_userid,
                agv_remark = task.agv_remark,
                agv_createtime = task.agv_createtime,
                agv_realesstime = task.agv_realesstime,
                agv_finishedtime = DateTime.Now,
                agv_operatetype = operateType
            }, true);
        }
    }
}
