/*
 * Repository contract for base_ware_location, adding no members to IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Ibase_ware_locationRepository : IRepository<base_ware_location>
    {
    }
}
