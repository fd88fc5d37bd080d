/*
 * Repository contract for base_routing_table, adding no members to IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Ibase_routing_tableRepository : IRepository<base_routing_table>
    {
    }
}
