/*
 * JROutBind repository over an injected context. Instance builds a fresh repository with its own
 * new VOLContext on every access, so separate uses share no change tracking and no transaction.
 */
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class JROutBindRepository : RepositoryBase<JROutBind>, IJROutBindRepository
    {
        public JROutBindRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static JROutBindRepository Instance => new JROutBindRepository(new VOLContext());
    }
}
