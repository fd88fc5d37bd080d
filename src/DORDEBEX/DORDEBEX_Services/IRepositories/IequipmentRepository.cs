/*
 * A second repository contract over dt_equipmentinfo under another name, with no added members.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;

namespace DORDEBEX_Services.IRepositories
{
    public interface IequipmentRepository : IRepository<dt_equipmentinfo>
    {
    }
}
