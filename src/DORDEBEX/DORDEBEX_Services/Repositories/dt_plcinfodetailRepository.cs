/*
 * Repository for dt_plcinfodetail rows with only the inherited operations; Instance creates a
 * fresh repository and VOLContext each time it is read, so keep one when calls belong together.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class dt_plcinfodetailRepository : RepositoryBase<dt_plcinfodetail>, Idt_plcinfodetailRepository
    {
        public dt_plcinfodetailRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static dt_plcinfodetailRepository Instance => new dt_plcinfodetailRepository(new VOLContext());
    }
}
