/*
 * Runs a job body inside logging to the "Job" log, named after the Quartz job key. The text the
 * body returns is appended to the end message.
 */
using System;
using DORDEBEX_Common.Tools;
using Quartz;

namespace TORVOBEX.Jobs
{
    /// <summary>
    /// 调度任务基类：执行任务并记录开始、结束与异常
    /// </summary>
    public class JobBase
    {
        public void ExecuteJob(IJobExecutionContext context, Func<string> func)
        {
            string jobName = context.JobDetail.Key.Name;
            WriteLog.GetLog("Job").Write($"【{jobName}】开始执行", jobName);
            try
            {
                string result = func();
                WriteLog.GetLog("Job").Write($"【{jobName}】执行结束 {result}", jobName);
            }
            catch (Exception ex)
            {
                WriteLog.GetLog("Job").Write($"【{jobName}】执行异常:{ex}", jobName);
                // The bare throw keeps the original stack trace and lets Quartz still see the job
                // as failed after the exception is logged.
                throw;
            }
        }
    }
}
