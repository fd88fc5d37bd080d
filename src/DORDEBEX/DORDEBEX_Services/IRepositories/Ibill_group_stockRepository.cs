/*
 * Repository contract for bill_group_stock, adding no members to IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Ibill_group_stockRepository : IRepository<bill_group_stock>
    {
    }
}
