/*
 * Turns rows of the VV_Dispatch view, which Program.cs creates over dt_equipmentinfo, into the
 * JobOptions the scheduler works with. FindJobOptions only forwards to FindToJobOptions, which
 * filters through the inherited Find and copies the scheduling columns into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Repositories
{
    public class VV_DispatchRepository : RepositoryBase<VV_Dispatch>, IVV_DispatchRepository
    {
        public VV_DispatchRepository(VOLContext dbContext) : base(dbContext) { }

        /// <summary>
        /// 每次读取都使用新的上下文
        /// </summary>
        public static VV_DispatchRepository Instance => new VV_DispatchRepository(new VOLContext());

        public List<JobOptions> FindJobOptions(Expression<Func<VV_Dispatch, bool>> predicate)
        {
            return FindToJobOptions(predicate);
        }

        /// <summary>
        /// 查询调度并转为任务配置
        /// </summary>
        public List<JobOptions> FindToJobOptions(Expression<Func<VV_Dispatch, bool>> predicate)
        {
            // The view's Enable column is not copied into JobOptions, so a list of enabled jobs
            // only has to come from the predicate. ToList runs the query before the method
            // returns.
            return Find(predicate).Select(x => new JobOptions
            {
                JobName = x.JobName,
                JobGroup = x.JobGroup,
                AssemblyName = x.AssemblyName,
                ClassName = x.ClassName,
                TriggerType = x.TriggerType,
                IntervalSecond = x.IntervalSecond,
                CycleRunTimes = x.CycleRunTimes,
                Cron = x.Cron,
                BeginTime = x.BeginTime,
                EndTime = x.EndTime
            }).ToList();
        }
    }
}
