/*
 * Repository contract for dt_agvtask, adding no members to IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Idt_agvtaskRepository : IRepository<dt_agvtask>
    {
    }
}
