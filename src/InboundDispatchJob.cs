/*
 * Quartz job whose Run takes the PLC client from "JobParams" and passes it to LineInboundExecutor,
 * first to send line inbound tasks, then for completion.
 */
using Quartz;
using System.Threading.Tasks;
using TORVOBEX.Jobs;
using TORVOBEX.SchedulerExecute.AGV;

namespace TORVOBEX
{
    public class InboundDispatchJob : JobBase, IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            // 这里可以凭需求进行个性化扩展性
            return Task.Run(() =>
            {
                // Exceptions land in the returned Task.Run task, and without
                // DisallowConcurrentExecution firings of this job may overlap.
                ExecuteJob(context, () => Run(context));
            });
        }

        public string Run(IJobExecutionContext context)
        {
            var clientObj = context.JobDetail.JobDataMap.Get("JobParams");

            WCSClient.PLCClient client = clientObj as WCSClient.PLCClient;

            LineInboundExecutor.SendLineInboundTask(client);

            LineInboundExecutor.LineInboundTaskCompleted(client);
            return "";
        }
    }
}
