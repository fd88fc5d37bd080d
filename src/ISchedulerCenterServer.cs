/*
 * Contract for the scheduler center, which manages jobs described by JobOptions (the projection of
 * VV_Dispatch rows) and the schedule as a whole. Most operations report through
 * WebResponseContent, while the existence check gives a bool and the status query a list of
 * TaskInfoDto.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Core.Utilities;

namespace TORVOBEX
{
    /// <summary>
    /// 调度中心
    /// </summary>
    public interface ISchedulerCenterServer
    {
        Task<WebResponseContent> AddScheduleJobAsync(JobOptions job);
        Task<bool> IsExistScheduleJobAsync(JobOptions job);
        Task<WebResponseContent> PauseJob(JobOptions job);
        Task<WebResponseContent> ResumeJob(JobOptions job);
        Task<WebResponseContent> StartScheduleAsync();
        Task<WebResponseContent> StopScheduleAsync();
        Task<List<TaskInfoDto>> GetTaskStaus(JobOptions jobOptions);
        Task<WebResponseContent> ExecuteJobAsync(JobOptions job);
    }
}
