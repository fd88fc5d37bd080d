/*
 * Quartz job whose Run does no work and returns an empty string; the call still goes through
 * ExecuteJob, and any exception is swallowed so a completed task is returned.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using TORVOBEX.Jobs;

namespace TORVOBEX
{
    [DisallowConcurrentExecution]
    public class StackerDispatchJob : JobBase, IJob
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
            return "";
        }
    }

}
