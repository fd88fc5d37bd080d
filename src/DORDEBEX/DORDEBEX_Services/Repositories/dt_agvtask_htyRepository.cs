/*
 * Stores dt_agvtask_hty history rows: AddTaskHistory copies a live dt_agvtask into a new history
 * entity, stamps it and adds it through the inherited Add.
 */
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
            dt_agvtask_hty history = new dt_agvtask_hty();
            // SetValues copies each task property whose name matches a history property, so
            // columns added to both types carry over with no change here; the two assignments
            // below then overwrite the copied values.
            DbContext.Entry(history).CurrentValues.SetValues(task);
            history.agv_finishedtime = DateTime.Now;
            history.agv_operatetype = operateType;
            return Add(history, true);
        }
    }
}
