/*
 * Repository for the dt_task_number counter rows that dt_task_numberService finds, creates and
 * increments; it adds nothing to RepositoryBase, and Instance is new per access.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_task_numberRepository : RepositoryBase<dt_task_number>, Idt_task_numberRepository
    {
        public dt_task_numberRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_task_numberRepository Instance => new dt_task_numberRepository(new VOLContext());
    }
}
