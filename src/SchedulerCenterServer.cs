/*
 * Wraps one Quartz scheduler, created on construction and cached in _scheduler, behind operations
 * that add, pause, resume, delete, fire and report on jobs described by JobOptions. Each job and
 * the trigger made for it share the key JobName/JobGroup, which is how the other methods find what
 * AddScheduleJobAsync created. Job classes are loaded by reflection from the options' assembly and
 * class names, and JobParams reaches the job through its data map. Triggers fire only after
 * StartScheduleAsync has started the scheduler. Most methods catch exceptions, write them to the
 * console and report through WebResponseContent.
 */
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading.Tasks;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Common;
using DORDEBEX_Core.Utilities;

namespace TORVOBEX
{
    public class SchedulerCenterServer : ISchedulerCenterServer, IDisposable
    {
        /// <summary>
        /// 任务调度对象
        /// </summary>
        private Task<IScheduler> _scheduler;
        private StdSchedulerFactory _jobFactory;

        public SchedulerCenterServer(StdSchedulerFactory jobFactory)
        {
            // _scheduler is still null here, so GetSchedulerAsync builds the scheduler from a
            // factory of its own rather than from jobFactory.
            _scheduler = GetSchedulerAsync();
            this._jobFactory = jobFactory;
        }

        /// <summary>
        /// Returns the cached task once one exists, so every method shares a single scheduler; the
        /// first call configures the binary serializer for job data and asks a new
        /// StdSchedulerFactory for the scheduler.
        /// </summary>
        private Task<IScheduler> GetSchedulerAsync()
        {
            if (_scheduler != null)
                return _scheduler;
            else
            {
                var nvc = new NameValueCollection();
                nvc.Add("quartz.serializer.type", "binary");
                var factory = new StdSchedulerFactory(nvc);
                // The pending task itself is stored, so callers either await it or block on
                // .Result until creation finishes; after that, .Result returns at once.
                return this._scheduler = factory.GetScheduler();
            }
        }

        /// <summary>
        /// 新增调度任务
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<WebResponseContent> AddScheduleJobAsync(JobOptions job)
        {
            WebResponseContent Response = new WebResponseContent();

            // An existing job with the same key is deleted first, so adding acts as a replace; if
            // that delete fails, its error response is returned and nothing is scheduled.
            var hasJob = await IsExistScheduleJobAsync(job);
            if (hasJob)
            {
                Response = await StopScheduleJobAsync(job);
                if (!Response.Status)
                {
                    return Response;
                }
            }

            // GetType is called with throwOnError true, so a wrong assembly or class name throws
            // into the catch below, as do an invalid cron string or a missing BeginTime or EndTime
            // in the trigger builders. JobParams is stored as an object under the key the jobs
            // read back, and RequestRecovery asks Quartz to re-execute the job after a recovery or
            // fail-over situation.
            try
            {
                //1和第三个参数先获取到IJobDetail，然后通过DLL的方式通过反射获取实例。
                IJobDetail jobDetail = JobBuilder.Create(Assembly.Load(job.AssemblyName).GetType(job.ClassName, true)).WithIdentity(job.JobName, job.JobGroup)
                        .UsingJobData(new JobDataMap { { "JobParams", job.JobParams } })
                        .UsingJobData("TriggerOrderNo", job.JobName)
                        .UsingJobData("TriggerName", job.JobName + ".trigger")
                        .UsingJobData("TriggerGroup", job.JobGroup + ".triggerGroup")
                        .UsingJobData("TriggerBeginTime", job.BeginTime.ToString())
                        .UsingJobData("TriggerInterval", job.BeginTime.ToString())
                        .WithDescription(job.JobName != null ? job.JobName.ToString() : null)
                        .RequestRecovery()
                        .Build();

                //2创建Trigger，后面我们介绍这个Trigger中主要包括了七种触发器类型
                ITrigger trigger;
                // TriggerType 1 picks a simple interval trigger; every other value, including 0,
                // falls to a cron trigger built from job.Cron.
                if (job.TriggerType == 1)
                {
                    trigger = CreateSimpleTrigger(job);
                }
                else
                {
                    trigger = CreateCronTrigger(job);
                }

                //3告诉Quartz使用什么名称将给定的Job添加到调度程序,当jobDetail和Trigger建立好后就可以通过以下形式来完成一个任务的执行。
                var Scheduler = await _scheduler;
                // Scheduling before StartScheduleAsync is allowed; the trigger simply waits until
                // the scheduler starts.
                await Scheduler.ScheduleJob(jobDetail, trigger);

                // After a replace, Response is the object StopScheduleJobAsync returned, so its
                // message is the one passed back here.
                Response.Status = true;
            }
            catch (Exception ex)
            {
                // Status is not set in this branch; the failure shows only in Message and on the
                // console.
                await Console.Out.WriteLineAsync($"【{job.JobName}】计划任务启动异常:【{ex.Message}】");
                Response.Message = $"【{job.JobName}】计划任务启动异常:【{ex.Message}】";
            }
            return Response;
        }

        /// <summary>
        /// 判断调度任务是否存在
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<bool> IsExistScheduleJobAsync(JobOptions job)
        {
            JobKey jobKey = new JobKey(job.JobName, job.JobGroup);
            // CheckExists looks only at the job key, not at whether the job still has triggers.
            var isContains = await _scheduler.Result.CheckExists(jobKey);
            if (isContains)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 暂时任务
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<WebResponseContent> PauseJob(JobOptions job)
        {
            WebResponseContent Response = new WebResponseContent();
            try
            {
                JobKey jobKey = new JobKey(job.JobName, job.JobGroup);
                // A missing job is reported as an error and nothing is paused.
                if (!await _scheduler.Result.CheckExists(jobKey))
                {
                    await Console.Out.WriteLineAsync($"未找到要暂停的任务:【{job.JobName}】");
                    Response = Response.Error($"未找到要暂停的任务:【{job.JobName}】");
                    return Response;
                }
                // Pausing a job pauses all of its triggers; the job stays registered, and
                // ResumeJob with the same key reactivates them.
                await _scheduler.Result.PauseJob(jobKey);

                await Console.Out.WriteLineAsync($"【{job.JobName}】任务计划暂停成功");
                Response = Response.OK($"【{job.JobName}】暂停成功");
            }
            catch (Exception ex)
            {
                await Console.Out.WriteLineAsync($"【{job.JobName}】暂停任务异常:【{ex.Message}】");
                Response = Response.Error($"【{job.JobName}】暂停任务异常:【{ex.Message}】");
            }
            return Response;
        }

        /// <summary>
        /// 恢复任务
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<WebResponseContent> ResumeJob(JobOptions job)
        {
            WebResponseContent Response = new WebResponseContent();
            try
            {
                JobKey jobKey = new JobKey(job.JobName, job.JobGroup);
                if (!await _scheduler.Result.CheckExists(jobKey))
                {
                    await Console.Out.WriteLineAsync($"未找到要恢复的任务:【{job.JobName}】");
                    Response = Response.Error($"未找到要恢复的任务:【{job.JobName}】");
                    return Response;
                }
                await _scheduler.Result.ResumeJob(jobKey);

                await Console.Out.WriteLineAsync($"【{job.JobName}】任务计划恢复成功");
                Response = Response.OK($"【{job.JobName}】恢复成功");
            }
            catch (Exception ex)
            {
                await Console.Out.WriteLineAsync($"恢复任务【{job.JobName}】异常:【{ex.Message}】");
                Response = Response.Error($"恢复任务异常:【{ex.Message}】");
            }
            return Response;
        }

        /// <summary>
        /// 开启任务调度
        /// </summary>
        /// <returns></returns>
        public async Task<WebResponseContent> StartScheduleAsync()
        {
            WebResponseContent Response = new WebResponseContent();
            try
            {
                // An already started scheduler is reported as an error rather than restarted; a
                // scheduler shut down by StopScheduleAsync is not replaced here, because
                // _scheduler keeps the shut-down instance.
                if (!_scheduler.Result.IsStarted)
                {
                    await _scheduler.Result.Start();
                    await Console.Out.WriteLineAsync("任务调度开启！");
                    Response = Response.OK("任务调度开启成功");
                }
                else
                {
                    await Console.Out.WriteLineAsync("任务调度已经开启");
                    Response = Response.Error("任务调度已经开启");
                }
            }
            catch (Exception ex)
            {
                await Console.Out.WriteLineAsync("任务调度开启异常:" + ex.Message);
                Response = Response.Error("任务调度开启异常:" + ex.Message);
            }
            return Response;
        }

        /// <summary>
        /// 停止任务调度
        /// </summary>
        /// <returns></returns>
        public async Task<WebResponseContent> StopScheduleAsync()
        {
            WebResponseContent Response = new WebResponseContent();
            try
            {
                if (!_scheduler.Result.IsShutdown)
                {
                    // Shutdown without arguments does not wait for running jobs; the cached
                    // _scheduler still refers to this instance afterwards, so later calls act on a
                    // shut-down scheduler.
                    await _scheduler.Result.Shutdown();
                    await Console.Out.WriteLineAsync("任务调度停止！");
                    Response = Response.OK("任务调度停止成功");
                }
                else
                {
                    await Console.Out.WriteLineAsync("任务调度已经停止");
                    Response = Response.Error("任务调度已经停止");
                }
            }
            catch (Exception ex)
            {
                await Console.Out.WriteLineAsync("任务调度停止异常:+" + ex.Message);
                Response = Response.Error("任务调度停止异常:+" + ex.Message);
            }
            return Response;
        }

        /// <summary>
        /// 停止计划任务
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<WebResponseContent> StopScheduleJobAsync(JobOptions job)
        {
            WebResponseContent Response = new WebResponseContent();
            try
            {
                JobKey jobKey = new JobKey(job.JobName, job.JobGroup);
                if (!await _scheduler.Result.CheckExists(jobKey))
                {
                    await Console.Out.WriteLineAsync($"未找到要暂停的任务:【{job.JobName}】");
                    Response = Response.Error($"未找到要暂停的任务:【{job.JobName}】");
                    return Response;
                }

                // DeleteJob removes the job with all of its triggers, so unlike PauseJob nothing
                // is left to resume; AddScheduleJobAsync relies on this to replace a job.
                await _scheduler.Result.DeleteJob(jobKey);

                await Console.Out.WriteLineAsync($"【{job.JobName}】任务计划暂停成功");
                Response = Response.OK($"【{job.JobName}】暂停成功");
            }
            catch (Exception ex)
            {
                await Console.Out.WriteLineAsync($"【{job.JobName}】任务计划暂停异常:【{ex.Message}】");
                Response = Response.Error($"暂停任务异常:【{ex.Message}】");
            }
            return Response;
        }

        public async Task<List<TaskInfoDto>> GetTaskStaus(JobOptions jobOptions)
        {
            List<TaskInfoDto> ls = new List<TaskInfoDto>();
            // noTask is the single row returned when the job or its triggers cannot be found,
            // marked 不存在 and carrying the caller's PLCConnectState.
            List<TaskInfoDto> noTask = new List<TaskInfoDto>() {
                    new TaskInfoDto { JobId = Extension.ObjToString(jobOptions.JobName), JobGroup = jobOptions.JobGroup,
                    TriggerId = "", TriggerGroup = "", TriggerStatus = "不存在", PLCConnetState = jobOptions.PLCConnectState }
                  };
            // Nothing in this method is caught, so scheduler exceptions reach the caller.
            var jobKey = new JobKey(jobOptions.JobName.ToString(), jobOptions.JobGroup);
            var job = await _scheduler.Result.GetJobDetail(jobKey);
            if (job == null)
            {
                return noTask;
            }

            var triggers = await _scheduler.Result.GetTriggersOfJob(jobKey);
            if (triggers == null || triggers.Count == 0)
            {
                return noTask;
            }

            // Each trigger of the job yields one row, with its state turned into text and mapped
            // to a label by GetTriggerState.
            foreach (ITrigger trigger in triggers)
            {
                TriggerState triggerState = await _scheduler.Result.GetTriggerState(trigger.Key);
                string state = GetTriggerState(Extension.ObjToString(triggerState));

                ls.Add(new TaskInfoDto()
                {
                    JobId = job.Key.Name,
                    JobGroup = job.Key.Group,
                    TriggerId = trigger.Key.Name,
                    TriggerGroup = trigger.Key.Group,
                    TriggerStatus = state,
                    PLCConnetState = jobOptions.PLCConnectState
                });
            }
            return ls;
        }

        /// <summary>
        /// Maps a trigger state, given as an enum name in any letter case or as a number string, to
        /// a Chinese label; for example "Paused" is upper-cased to "PAUSED" and yields 暂停, while
        /// null or an unmatched key returns null.
        /// </summary>
        public string GetTriggerState(string key)
        {
            string state = null;
            if (key != null)
                key = key.ToUpper();
            switch (key)
            {
                case "1":
                    state = "暂停";
                    break;
                case "2":
                    state = "完成";
                    break;
                case "3":
                    state = "出错";
                    break;
                case "4":
                    state = "阻塞";
                    break;
                case "0":
                    state = "正常";
                    break;
                case "-1":
                    state = "不存在";
                    break;
                case "BLOCKED":
                    state = "阻塞";
                    break;
                case "COMPLETE":
                    state = "完成";
                    break;
                case "ERROR":
                    state = "出错";
                    break;
                case "NONE":
                    state = "不存在";
                    break;
                case "NORMAL":
                    state = "正常";
                    break;
                case "PAUSED":
                    state = "暂停";
                    break;
            }
            return state;
        }

        /// <summary>
        /// 简单触发器
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        private ITrigger CreateSimpleTrigger(JobOptions job)
        {
            // CycleRunTimes counts total firings, while Quartz's repeat count excludes the first,
            // hence the minus one: 3 gives repeat count 2, firing at BeginTime, BeginTime +
            // IntervalSecond and BeginTime + 2 × IntervalSecond, unless EndTime comes first.
            if (job.CycleRunTimes > 0)
            {
                return TriggerBuilder.Create().WithIdentity(job.JobName, job.JobGroup).StartAt(job.BeginTime.Value)
                     .WithSimpleSchedule(x => x.WithIntervalInSeconds(job.IntervalSecond).WithRepeatCount(job.CycleRunTimes - 1))
                    .EndAt(job.EndTime.Value)
                    .Build();
            }
            // Zero or less repeats every IntervalSecond until EndTime; both branches need
            // BeginTime and EndTime to hold values, since .Value is read unconditionally.
            return TriggerBuilder.Create().WithIdentity(job.JobName, job.JobGroup).StartAt(job.BeginTime.Value)
                    .WithSimpleSchedule(x => x.WithIntervalInSeconds(job.IntervalSecond).RepeatForever())
                    .EndAt(job.EndTime.Value)
                    .Build();
        }

        /// <summary>
        /// cron表达式方式创建
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        private ITrigger CreateCronTrigger(JobOptions job)
        {
            // The cron expression sets the firing times within BeginTime and EndTime, and the
            // trigger takes the job's name and group as its key, like the simple trigger.
            return TriggerBuilder.Create().WithIdentity(job.JobName, job.JobGroup).StartAt(job.BeginTime.Value).EndAt(job.EndTime.Value).WithCronSchedule(job.Cron).ForJob(job.JobName, job.JobGroup).Build();
        }

        /// <summary>
        /// 执行一个后台任务
        /// </summary>
        /// <param name="job">任务对象</param>
        /// <returns></returns>
        public async Task<WebResponseContent> ExecuteJobAsync(JobOptions job)
        {
            WebResponseContent result = new WebResponseContent();
            try
            {
                // The job key and the TriggerKey below use the same name and group that
                // AddScheduleJobAsync gives both job and trigger.
                JobKey jobKey = new JobKey(job.JobName.ToString(), job.JobGroup);
                // A job that does not exist yet is added, fired once and loses its own trigger, so
                // Quartz removes it after that firing and it does not stay scheduled.
                if (!await _scheduler.Result.CheckExists(jobKey))
                {
                    //创建不启动
                    await AddScheduleJobAsync(job);
                    // TriggerJob only queues a firing; unscheduling the job's own trigger keeps
                    // that firing, where deleting the job would drop it.
                    await _scheduler.Result.TriggerJob(jobKey);
                    await _scheduler.Result.UnscheduleJob(new TriggerKey(job.JobName, job.JobGroup));//任务执行后，再把任务停止掉
                    result.Status = true;
                    result.Message = "立即执行计划任务:【" + job.JobName + "】成功";
                    return result;
                }
                // An existing job gets one extra immediate firing next to its own schedule, which
                // stays unchanged; for a DisallowConcurrentExecution job, that firing waits while
                // a run is in progress.
                await _scheduler.Result.TriggerJob(jobKey);
                result.Status = true;
                result.Message = "立即执行计划任务:【" + job.JobName + "】成功";
            }
            catch (Exception ex)
            {
                // On failure, Status is left as constructed and only Message reports the
                // exception.
                result.Message = "立即执行计划任务失败:【" + ex.Message + "】";
            }
            return result;
        }

        /// <summary>
        /// Releases nothing; the scheduler is shut down only through StopScheduleAsync.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
