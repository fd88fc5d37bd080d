/*
 * Data access for bill_pda_groupdisk built on RepositoryBase alone; each access to Instance gives
 * a separate repository over its own context, so nothing loaded through one is tracked by another.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class bill_pda_groupdiskRepository : RepositoryBase<bill_pda_groupdisk>, Ibill_pda_groupdiskRepository
    {
        public bill_pda_groupdiskRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static bill_pda_groupdiskRepository Instance => new bill_pda_groupdiskRepository(new VOLContext());
    }
}
