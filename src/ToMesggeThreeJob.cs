/*
 * Quartz job that, through ExecuteJob, calls AGVSchedulerExecute.AgvAndEquiWorkThree on each
 * firing without reading job data; exceptions are swallowed, and DisallowConcurrentExecution keeps
 * runs from overlapping.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using TORVOBEX.Jobs;
using TORVOBEX.SchedulerExecute.AGV;

namespace TORVOBEX
{
    [DisallowConcurrentExecution]
    public class ToMesggeThreeJob : JobBase, IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                ExecuteJob(context, () => Run(context));
            }
            catch (Exception)
            {
            }

            return Task.FromResult(string.Empty);
        }

        public string Run(IJobExecutionContext context)
        {
            AGVSchedulerExecute.AgvAndEquiWorkThree();
            return "";
        }
    }
}
