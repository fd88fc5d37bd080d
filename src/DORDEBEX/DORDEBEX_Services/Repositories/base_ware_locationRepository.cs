/*
 * Repository for base_ware_location with no members beyond RepositoryBase; because Instance makes
 * a new object each time, keep the returned repository when several calls must see one context.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class base_ware_locationRepository : RepositoryBase<base_ware_location>, Ibase_ware_locationRepository
    {
        public base_ware_locationRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static base_ware_locationRepository Instance => new base_ware_locationRepository(new VOLContext());
    }
}
