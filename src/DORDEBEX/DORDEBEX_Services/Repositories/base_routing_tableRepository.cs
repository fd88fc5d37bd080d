/*
 * Data access for base_routing_table that relies wholly on the inherited RepositoryBase
 * operations; Instance is built anew on each access, so two reads through it never share tracked
 * entities.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class base_routing_tableRepository : RepositoryBase<base_routing_table>, Ibase_routing_tableRepository
    {
        public base_routing_tableRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static base_routing_tableRepository Instance => new base_routing_tableRepository(new VOLContext());
    }
}
