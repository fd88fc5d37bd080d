/*
 * Repository contract for bill_pda_groupdisk, adding no members to IRepository.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface Ibill_pda_groupdiskRepository : IRepository<bill_pda_groupdisk>
    {
    }
}
