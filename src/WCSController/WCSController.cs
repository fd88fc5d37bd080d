/*
 * Control endpoints for the WCS service and its scheduler. Every action is a POST at
 * api/WCS/{action} that delegates to the WCSService method of the same name and returns its
 * result, mostly a WebResponseContent.
 */
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Core.Utilities;
using Microsoft.AspNetCore.Mvc;

namespace TORVOBEX.WCSController
{
    /// <summary>
    /// WCS 服务控制
    /// </summary>
    [ApiController]
    [Route("api/WCS/[action]")]
    public class WCSController : ControllerBase
    {
        [HttpPost]
        public WebResponseContent StartService() => WCSService.StartService();

        [HttpPost]
        public WebResponseContent CloseService() => WCSService.CloseService();

        [HttpPost]
        public WebResponseContent CheckServerState() => WCSService.CheckServerState();

        /// <summary>
        /// The SaveModel body carries which job to pause or resume; WCSService interprets it.
        /// </summary>
        [HttpPost]
        public WebResponseContent PauseOrResumeJob([FromBody] SaveModel saveModel) => WCSService.PauseOrResumeJob(saveModel);

        [HttpPost]
        public WebResponseContent StartSchedule() => WCSService.StartSchedule();

        [HttpPost]
        public WebResponseContent CloseSchedule() => WCSService.CloseSchedule();

        [HttpPost]
        public WebResponseContent ConnectServer() => WCSService.ConnectServer();

        [HttpPost]
        public WebResponseContent DisconnectServer() => WCSService.DisconnectServer();

        [HttpPost]
        public WebResponseContent GetTaskStaus() => WCSService.GetTaskStaus();

        /// <summary>
        /// The route keeps the Async suffix because of the option set in Program.cs. The job name
        /// comes as a quoted JSON string, and the call is synchronous despite its name.
        /// </summary>
        [HttpPost]
        public WebResponseContent ExecuteJobAsync([FromBody] string jobName) => WCSService.ExecuteJobAsync(jobName);

        /// <summary>
        /// Takes no body; paging and filtering, if any, are decided in WCSService.
        /// </summary>
        [HttpPost]
        public PageGridData<TaskInfoDto> GetPageData() => WCSService.GetPageData();

        /// <summary>
        /// Like ExecuteJobAsync, the job name is a quoted JSON string body; the returned JobOptions
        /// is serialized with its declared property names.
        /// </summary>
        [HttpPost]
        public JobOptions GetJobOptions([FromBody] string jobName) => WCSService.GetJobOptions(jobName);
    }
}
