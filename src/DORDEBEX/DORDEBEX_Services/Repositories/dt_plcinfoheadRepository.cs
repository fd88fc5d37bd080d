/*
 * Data access for dt_plcinfohead built only on RepositoryBase; each read of Instance yields an
 * unshared repository whose context tracks nothing loaded elsewhere.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_plcinfoheadRepository : RepositoryBase<dt_plcinfohead>, Idt_plcinfoheadRepository
    {
        public dt_plcinfoheadRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_plcinfoheadRepository Instance => new dt_plcinfoheadRepository(new VOLContext());
    }
}
