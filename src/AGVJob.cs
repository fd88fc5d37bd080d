/*
 * Quartz job whose Run reads the PLC client stored under "JobParams" and passes it to
 * AGVSchedulerExecute.SendAGVTask1, then to UpdateState. DisallowConcurrentExecution keeps runs of
 * the same job from overlapping.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using TORVOBEX.Jobs;
using TORVOBEX.SchedulerExecute.AGV;

namespace TORVOBEX
{
    [DisallowConcurrentExecution]
    public class AGVJob : JobBase, IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Any exception escaping ExecuteJob is swallowed here, so Quartz always receives a
                // completed task.
                ExecuteJob(context, () => Run(context));
            }
            catch (Exception)
            {
            }

            return Task.FromResult(string.Empty);
        }

        public string Run(IJobExecutionContext context)
        {
            var clientObj = context.JobDetail.JobDataMap.Get("JobParams");
            WCSClient.PLCClient client = clientObj as WCSClient.PLCClient;

            AGVSchedulerExecute.SendAGVTask1(client);

            AGVSchedulerExecute.UpdateState(client);

            return "";
        }
    }
}
