/*
 * Implements the repository contract over the single VOLContext passed to the constructor, so
 * repositories built on the same context share its change tracker and its transaction. When
 * isSaveChanges is false, Add, Update and Delete only stage their changes, and a later SaveChanges
 * or a committed transaction writes them. DbContextBeginTransaction runs a callback inside a
 * SQLite transaction and commits only when the callback reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_Core.BaseProvider
{
    /// <summary>
    /// 仓储基类：同一上下文上的查询与增删改
    /// </summary>
    public abstract class RepositoryBase<TEntity> : IRepository<TEntity> where TEntity : class
    {
        protected RepositoryBase(VOLContext dbContext)
        {
            DbContext = dbContext;
        }

        protected VOLContext DbContext { get; }

        /// <summary>
        /// Resolved from the context on every access.
        /// </summary>
        private DbSet<TEntity> DBSet => DbContext.Set<TEntity>();

        public List<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            return DBSet.Where(predicate).ToList();
        }

        public TEntity FindFirst(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, object>> orderBy = null)
        {
            IQueryable<TEntity> query = DBSet.Where(predicate);
            // A null orderBy takes the first row in the order the database returns; FirstOrDefault
            // gives null when nothing matches.
            return (orderBy == null ? query : query.OrderBy(orderBy)).FirstOrDefault();
        }

        public int Add(TEntity entity, bool isSaveChanges = true)
        {
            DBSet.Add(entity);
            // The result is the number of rows SaveChanges wrote, and that covers every pending
            // change in the context, not only this entity; it is 0 when saving is deferred.
            return isSaveChanges ? DbContext.SaveChanges() : 0;
        }

        public int Update(TEntity entity, bool isSaveChanges = true)
        {
            DBSet.Update(entity);
            return isSaveChanges ? DbContext.SaveChanges() : 0;
        }

        public int Delete(TEntity entity, bool isSaveChanges = true)
        {
            DBSet.Remove(entity);
            return isSaveChanges ? DbContext.SaveChanges() : 0;
        }

        /// <summary>
        /// 事务执行：返回 Status 为 true 时提交，否则或出现异常时回滚
        /// </summary>
        public WebResponseContent DbContextBeginTransaction(Func<WebResponseContent> action)
        {
            // Opening the connection here keeps it open for the whole transaction, instead of EF
            // Core opening and closing it for each command.
            DbContext.Database.OpenConnection();
            // 延迟事务：其它上下文在事务中仍可读写
            using var transaction = ((SqliteConnection)DbContext.Database.GetDbConnection()).BeginTransaction(deferred: true);
            // Commands from this context, including SaveChanges calls inside the callback, now run
            // in this transaction.
            DbContext.Database.UseTransaction(transaction);
            try
            {
                WebResponseContent content = action();
                // A null result and a false Status both cause a rollback; a null result is then
                // returned to the caller as it is.
                if (content?.Status == true)
                {
                    // Writes changes the callback staged with isSaveChanges false, so that they
                    // join the commit.
                    DbContext.SaveChanges();
                    transaction.Commit();
                }
                else
                {
                    Rollback(transaction);
                }
                return content;
            }
            catch (Exception ex)
            {
                Rollback(transaction);
                // Exceptions do not escape: after the rollback the exception message is returned
                // as an error result.
                return WebResponseContent.Instance.Error(ex.Message);
            }
            finally
            {
                // Detaches the transaction on every path, so later work on this context does not
                // use the disposed transaction.
                DbContext.Database.UseTransaction(null);
            }
        }

        /// <summary>
        /// 回滚并丢弃上下文中已失效的跟踪状态
        /// </summary>
        private void Rollback(SqliteTransaction transaction)
        {
            transaction.Rollback();
            // Without clearing, rolled-back entities would stay tracked and a later SaveChanges on
            // this context would write them again.
            DbContext.ChangeTracker.Clear();
        }
    }
}
