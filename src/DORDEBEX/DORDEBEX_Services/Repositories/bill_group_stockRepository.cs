/*
 * Repository for bill_group_stock rows using only inherited operations; every read of Instance
 * builds its own repository and VOLContext, so callers keep the instance across related calls.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class bill_group_stockRepository : RepositoryBase<bill_group_stock>, Ibill_group_stockRepository
    {
        public bill_group_stockRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static bill_group_stockRepository Instance => new bill_group_stockRepository(new VOLContext());
    }
}
