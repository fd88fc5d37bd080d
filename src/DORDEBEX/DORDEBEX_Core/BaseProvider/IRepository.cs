/*
 * Repository contract for one entity type: query by predicate, take the first match with optional
 * ordering, add, update or delete with an optional immediate save, and run work inside a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using DORDEBEX_Core.Utilities;

namespace DORDEBEX_Core.BaseProvider
{
    public interface IRepository<TEntity> where TEntity : class
    {
        List<TEntity> Find(Expression<Func<TEntity, bool>> predicate);
        TEntity FindFirst(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, object>> orderBy = null);
        int Add(TEntity entity, bool isSaveChanges = true);
        int Update(TEntity entity, bool isSaveChanges = true);
        int Delete(TEntity entity, bool isSaveChanges = true);
        WebResponseContent DbContextBeginTransaction(Func<WebResponseContent> action);
    }
}
