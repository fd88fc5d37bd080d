/*
 * Repository contract for AGV task history; it adds AddTaskHistory(task, operateType) to
 * IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Idt_agvtask_htyRepository : IRepository<dt_agvtask_hty>
    {
        int AddTaskHistory(dt_agvtask task, string operateType);
    }
}
