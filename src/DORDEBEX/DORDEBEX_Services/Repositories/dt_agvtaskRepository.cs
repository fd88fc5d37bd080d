/*
 * Repository for the live dt_agvtask rows that dt_agvtask_htyRepository copies into history; it
 * adds nothing to RepositoryBase, and Instance is never shared between reads.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_agvtaskRepository : RepositoryBase<dt_agvtask>, Idt_agvtaskRepository
    {
        public dt_agvtaskRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_agvtaskRepository Instance => new dt_agvtaskRepository(new VOLContext());
    }
}
