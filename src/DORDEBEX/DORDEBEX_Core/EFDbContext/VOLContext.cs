/*
 * EF Core context over SQLite that builds its model by reflection. Each public, non-nested class
 * in the namespace of dt_agvtask becomes an entity type, so adding a class there adds it to the
 * model.
 */
using System;
using System.Linq;
using DORDEBEX_Entity.DomainModels;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_Core.EFDbContext
{
    /// <summary>
    /// 数据库上下文，连接字符串来自设置
    /// </summary>
    public class VOLContext : DbContext
    {
        public VOLContext() { }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The connection string is read from AppSetting whenever a context instance configures
            // itself.
            optionsBuilder.UseSqlite(AppSetting.DbConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // DomainModels 下的每个实体一张表，VV_Dispatch 为视图
            foreach (Type type in typeof(dt_agvtask).Assembly.GetTypes().Where(t => t.Namespace == typeof(dt_agvtask).Namespace && t.IsClass && !t.IsNested && t.IsPublic))
            {
                modelBuilder.Entity(type);
            }
            // Keyless and mapped to a view, so rows can be queried but SaveChanges cannot insert
            // or update them.
            modelBuilder.Entity<VV_Dispatch>().HasNoKey().ToView(nameof(VV_Dispatch));
        }
    }
}
