/*
 * Repository for dt_equipmentinfo, the table that the VV_Dispatch view in Program.cs selects from;
 * it relies on RepositoryBase alone, and each Instance access has its own context.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_equipmentinfoRepository : RepositoryBase<dt_equipmentinfo>, Idt_equipmentinfoRepository
    {
        public dt_equipmentinfoRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_equipmentinfoRepository Instance => new dt_equipmentinfoRepository(new VOLContext());
    }
}
