/*
 * Runs a warehouse control service as one static class: it connects PLC clients, schedules one job
 * per enabled dispatch entry, and answers material and AGV task requests from an upstream MES.
 * StartService calls ConnectServer before StartSchedule, because StartSchedule hands each job the
 * connected client whose PLCName equals the job name. The request handlers share that static
 * Clients list and find PLC clients by fixed names. They read and write location, group-stock,
 * AGV-task and task-number records through repositories that share one VOLContext per call, and
 * they report each outcome through MESAPIInvoke.GetInterfaceInfo and WriteLog. Shared static state
 * is the client list, the jobs cache, the scheduler, the choose/type flags and an interlocked call
 * guard, so the handlers keep state between calls.
 */
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;
using IRepositories = DORDEBEX_Services.IRepositories;

namespace TORVOBEX
{
    /// <summary>
    /// Every member is static, so the client list, scheduler, job cache and flags below are shared
    /// by every caller in the process. No instance of this class holds its own state.
    /// </summary>
    public class WCSService
    {
        /// <summary>
        /// Holds only the PLC clients whose Connect result contained "连接成功". It is set to null by
        /// DisconnectServer and by a failed ConnectServer. CheckServerState counts the service as
        /// running only when this list has at least one entry, and the handlers find their AGV and
        /// hoist clients in it by PLCName.
        /// </summary>
        public static List<PLCClient> Clients;

        public static List<PLCClient> ClientsNoConn;

        /// <summary>
        /// Cache of every dispatch row, disabled ones included, loaded by ConnectServer and
        /// reloaded by GetTaskStaus and GetPageData when it is empty. ConnectServer writes each
        /// job's PLC connect text into it, and GetJobOptions and ExecuteJobAsync look jobs up here
        /// by JobName.
        /// </summary>
        private static List<JobOptions> jobs = new List<JobOptions>();
        /// <summary>
        /// A non-null value is what CheckServerState and CloseService treat as "scheduler started".
        /// StartSchedule assigns a fresh instance and sets it back to null when adding or starting
        /// jobs fails, and CloseService clears it after stopping.
        /// </summary>
        public static ISchedulerCenterServer scheduler;

        //锁数量自增标志
        private static int _MESCallLock = 0;
        
        /// <summary>
        /// 启动WCS服务
        /// </summary>
        public static WebResponseContent StartService()
        {
            // The result is replaced on every path below, so this default only matters if the
            // exception handler's Error call is what sets the message.
            WebResponseContent content = new WebResponseContent();
            try
            {
                // CheckServerState has a side effect: when it reports "not running" it calls
                // CloseService. So a start from the stopped state first runs CloseService, which
                // returns "任务调度已停止" harmlessly when the scheduler is already null.
                if (!CheckServerState().Status)//判断服务是否已经开启，没有开启进行下面操作
                {
                    // 启动时如果token为空自动获取
                    DORDEBEX.Helper.GetToken();
                    // The connection must come first: StartSchedule copies Clients into each job's
                    // JobParams by name, so the schedule built before a connection would hold no
                    // clients.
                    WebResponseContent responseContent = ConnectServer();
                    if (responseContent.Status)//连接PLC
                    {
                        // If StartSchedule returns an error, the clients just opened are closed
                        // again, so a failed start leaves Clients null instead of holding open
                        // connections with no jobs to use them.
                        content = StartSchedule();//开启任务调度
                        if (!content.Status)
                        {
                            DisconnectServer();
                        }
                    }
                    else
                    {
                        // DisconnectServer still runs on a connect failure to drop any clients
                        // that were opened before the failure. Its own result is discarded, and
                        // ConnectServer's message is what the caller sees.
                        DisconnectServer();
                        content = responseContent;
                    }
                }
                else
                {
                    // Already running is reported as an error, so a second start never rebuilds
                    // the scheduler or reconnects the PLCs.
                    content = WebResponseContent.Instance.Error("服务已开启");
                }
            }
            catch (Exception ex)
            {
                content = content.Error(ex.Message);
            }
            return content;
        }

        /// <summary>
        ///关闭服务
        /// </summary>
        public static WebResponseContent CloseService()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // Scheduler presence is the only test here. Clients are disconnected and the
                // scheduler cleared even when CloseSchedule reports an error, because that error
                // comes back as a value that is ignored, not as an exception.
                if (scheduler != null)
                {
                    CloseSchedule();
                    DisconnectServer();
                    scheduler = null;
                    content = content.OK();
                }
                else
                {
                    // Returned when the service is already stopped. Calls from CheckServerState
                    // land here whenever the scheduler is null.
                    content = WebResponseContent.Instance.Error("任务调度已停止");
                }
            }
            catch (Exception ex)
            {
                content = WebResponseContent.Instance.Error(ex.Message);
            }
            return content;
        }

        //判断服务状态
        public static WebResponseContent CheckServerState()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // Both conditions are needed: a scheduler with zero connected clients counts as
                // stopped. Because the scheduler test comes first, a null Clients list is never
                // touched while the scheduler is null.
                if (scheduler != null && Clients.Any())
                {
                    content = content.OK();
                }
                else
                {
                    // Stopping on a "not running" verdict makes this a state-changing call. For
                    // example, a scheduler that is set while Clients is empty gets stopped and
                    // cleared here.
                    CloseService();
                    content = content.Error("服务已关闭");
                }
            }
            catch (Exception ex)
            {
                content = WebResponseContent.Instance.Error(ex.Message);
            }
            return content;
        }

        /// <summary>
        /// 暂停或启动任务
        /// </summary>
        public static WebResponseContent PauseOrResumeJob(SaveModel saveModel)
        {
            // The equipment record change and the pause or resume call both run inside the
            // repository's transaction helper, and the helper's WebResponseContent is returned as
            // is.
            return dt_equipmentinfoRepository.Instance.DbContextBeginTransaction(() =>
            {
                #region 修改任务状态
                // The equipment is read through a repository on a new VOLContext but written
                // through the shared Instance repository below. The lookup key is the "equipNum"
                // entry of MainData, compared with equipment_name.
                dt_equipmentinfo dt_Equipment = new dt_equipmentinfoRepository(new DORDEBEX_Core.EFDbContext.VOLContext()).FindFirst(x => x.equipment_name == saveModel.MainData["equipNum"].ToString());
                if (dt_Equipment == null) { return WebResponseContent.Instance.Error(string.Format($"未找到该设备【{saveModel.MainData["equipNum"]}】")); }
                // Toggles the stored state. Normal becomes Stop, and any other stored value, Stop
                // included, becomes Normal.
                if (dt_Equipment.equipment_state == EquipmentState.Normal.ToString()) { dt_Equipment.equipment_state = EquipmentState.Stop.ToString(); }
                else { dt_Equipment.equipment_state = EquipmentState.Normal.ToString(); }

                int num = dt_equipmentinfoRepository.Instance.Update(dt_Equipment, true);

                // Update's row count decides success. Zero or a negative count returns an error
                // before the scheduler is touched.
                if (num <=0 ) { return WebResponseContent.Instance.Error("设备状态修改失败"); }
                #endregion

                #region 修改定时任务状态

                // The job key relies on equipment_name matching a dispatch JobName and
                // equipment_type matching its JobGroup. Those are the fields StartSchedule
                // registered the job under.
                JobOptions jobOptions =new JobOptions() {JobName=dt_Equipment.equipment_name,JobGroup=dt_Equipment.equipment_type };

                // Without a running scheduler, or without a job under this key (next check), the
                // database toggle alone counts as success.
                if (scheduler == null) { return WebResponseContent.Instance.OK("设备状态修改成功"); }//判断定时任务是否开启

                var isExist=scheduler.IsExistScheduleJobAsync(jobOptions).Result;

                if (!isExist) { return WebResponseContent.Instance.OK("设备状态修改成功"); } //判断定时任务是否存在 不存在则不进行暂停或启动任务


                // The pause-or-resume choice follows the caller's "equipStatus" value, not the
                // toggled database value. For example, equipStatus "Normal" pauses the job, and
                // any other value resumes it.
                if (saveModel.MainData["equipStatus"].ToString() == EquipmentState.Normal.ToString())
                {
                    return scheduler.PauseJob(jobOptions).Result;
                }
                else
                {
                    return scheduler.ResumeJob(jobOptions).Result; 
                }

                #endregion

            });

            
        }


        /// <summary>
        /// 开启定时调度任务
        /// </summary>

        public static WebResponseContent StartSchedule()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                //启动job调度中心服务
                scheduler = new SchedulerCenterServer(new StdSchedulerFactory());
                // Only enabled dispatch rows are scheduled, and rows in the group
                // "EquipmentType_Stacker" are left out even when enabled.
                List<JobOptions> jobOptionsList = VV_DispatchRepository.Instance.FindToJobOptions(x => true && x.Enable == EquipmentState.Normal.ToString() && x.JobGroup!="EquipmentType_Stacker");
                jobOptionsList.ForEach(x =>
                {
                    // Each job carries the connected client with the same name as its PLC. The
                    // value is null when that PLC did not connect, and the job is still added.
                    x.JobParams = Clients.Where(y => y.PLCName == x.JobName).FirstOrDefault();
                });
                //判断是否有工作任务
                if (!jobOptionsList.Any())
                {
                    content = WebResponseContent.Instance.Error("当前未配置调度");
                    return content;
                }

                //添加定时任务
                for (int i = 0; i < jobOptionsList.Count; i++)
                {
                    // Jobs are added one at a time and the first failed add stops the loop. Jobs
                    // already added are not removed here, but the scheduler reference is dropped.
                    WebResponseContent responseContent = scheduler.AddScheduleJobAsync(jobOptionsList[i]).Result;
                    if (!responseContent.Status)
                    {
                        scheduler = null;
                        return responseContent;
                    }
                }
                //开启定时任务
                content = scheduler.StartScheduleAsync().Result;

            }
            catch (Exception ex)
            {
                content = content.Error(ex.Message);
                scheduler = null;
            }
            return content;
        }

        /// <summary>
        /// 关闭定时调度任务
        /// </summary>
        public static WebResponseContent CloseSchedule()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // With a null scheduler this throws, and the exception handler turns it into an
                // error result.
                content = scheduler.StopScheduleAsync().Result;
            }
            catch (Exception ex)
            {
                content = content.Error(ex.Message);
            }
            return content;
        }
        #region 连接、断开PLC
        public static WebResponseContent ConnectServer()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // A reconnect first disconnects any existing clients, so each PLC has at most one
                // live client from this class.
                if (Clients != null)
                {
                    DisconnectServer();
                }


                jobs = new List<JobOptions>();
                // The jobs cache is reloaded from all dispatch rows before the enabled filter
                // below, so disabled jobs still appear in status pages.
                jobs = VV_DispatchRepository.Instance.FindJobOptions(x => true);

                // PLC names come from enabled dispatch jobs, leaving out the one machine named in
                // the filter, which is never connected here.
                List<string> plcNames = VV_DispatchRepository.Instance.FindToJobOptions(x => true && x.Enable == EquipmentState.Normal.ToString()&&x.JobName!= "正机2号分切机5012").Select(x=>x.JobName).ToList();
                // With no names, the method returns before Clients is recreated. Clients is then
                // null if the disconnect above ran.
                if (plcNames.Count == 0)
                {
                    return content = WebResponseContent.Instance.Error("当前无PLC连接配置或设备被禁用");
                }

                //  客户端初始化并创建连接
                Clients = new List<PLCClient>();
                // Only PLC header rows whose plcinfo_name is one of the enabled job names are
                // connected.
                List<dt_plcinfohead> Infos = dt_plcinfoheadRepository.Instance.Find(x => plcNames.Contains(x.plcinfo_name));
                foreach (dt_plcinfohead item in Infos)
                {
                    // The client is built from the header's type and record. Name, remark and the
                    // plcinfo_down value are copied onto it for later lookups and reads.
                    PLCClient I_NameClient = new(item.plcinfo_type, item)
                    {
                        PLCName = item.plcinfo_name,
                        PLCDescroption = item.plcinfo_remark,
                        PLCDownLoc = item.plcinfo_down
                    };

                    string result = I_NameClient.Connect();

                    // Success is decided by the text "连接成功" inside the string Connect returns. A
                    // PLC that fails is left out of Clients with no error. For example, with three
                    // names and two successful connects, Clients holds two clients and the call
                    // still returns OK.
                    if (result.Contains("连接成功"))
                    {
                        // The connect text is stored on the matching cached job so GetPageData can
                        // show it when no scheduler is running.
                        jobs.Where(x => x.JobName == item.plcinfo_name).FirstOrDefault().PLCConnectState= result;
                        Clients.Add(I_NameClient);
                    }
                }
                // OK is returned even when no PLC connected. CheckServerState then reports the
                // service as stopped because Clients is empty.
                content = WebResponseContent.Instance.OK("PLC连接成功！");
            }
            catch (Exception ex)
            {
                content = WebResponseContent.Instance.Error(ex.Message);
                // Any exception during connecting leaves Clients null, which CheckServerState and
                // StartSchedule read as "no clients".
                Clients = null;
            }
            return content;
        }

        public static WebResponseContent DisconnectServer()
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // An empty or null list reports "no connection" but still falls through to clear
                // Clients.
                if (Clients != null && Clients.Count != 0)
                {
                    for (int i = 0; i < Clients.Count; i++)
                    {
                        // Each client is disconnected in list order. Null entries are skipped by
                        // the null-conditional call.
                        Clients[i]?.Disconnect();
                    }
                    content = WebResponseContent.Instance.OK($"已断开与PLC的连接！");
                }
                else
                {
                    content = WebResponseContent.Instance.Error("当前与PLC无连接！");
                }

                // Clients is cleared on both branches, so after this call every Clients.Find in
                // the handlers has no list to search.
                Clients = null;
            }
            catch (Exception ex)
            {
                content = WebResponseContent.Instance.Error(ex.Message);
            }
            return content;
        }
        #endregion

        #region 获取任务状态
        private static void Read(PLCClient client)
        {
        }
        #endregion


        #region 分页查询

        /// <summary>
        /// 获取任务状态
        /// </summary>
        /// <returns></returns>
        public static WebResponseContent GetTaskStaus()
        {
            WebResponseContent content = new WebResponseContent();
            List<TaskInfoDto> taskInfoDtos = new List<TaskInfoDto>();
            //获取定时任务和详细信息

            if (jobs.FirstOrDefault()==null)
            {
                jobs = VV_DispatchRepository.Instance.FindJobOptions(x => true);
            }


            for (int i = 0; i < jobs.Count; i++)
            {
                List<TaskInfoDto> temp = new List<TaskInfoDto>();


                // Without a scheduler, one placeholder row per job is built with TriggerStatus
                // "不存在". Its IsConnected is false when Clients is null or has no client of that
                // name.
                if (scheduler == null) { temp = new List<TaskInfoDto>() { new TaskInfoDto { JobId = jobs[i].JobName.ObjToString(),JobGroup=jobs[i].JobGroup,TriggerId="", TriggerGroup="",TriggerStatus="不存在", IsConnected=  Clients?.Where(x => x.PLCName == jobs[i].JobName).FirstOrDefault()?.IsConnected??false } }; }
                else { temp = scheduler.GetTaskStaus(jobs[i]).Result; }



                taskInfoDtos.AddRange(temp);
            }
            // The rows travel as the data payload of an OK result, with no message.
            return WebResponseContent.Instance.OK(null, taskInfoDtos);

        }
        #endregion

        #region 立即执行计划任务
        public static WebResponseContent ExecuteJobAsync(string jobName)
        {
            WebResponseContent content = new WebResponseContent();
            try
            {
                // The lookup uses the full jobs cache, so a disabled job that was never scheduled
                // is still found and passed to the scheduler.
                JobOptions JobOptions = jobs.Where(x => x.JobName == jobName).FirstOrDefault();
                if (JobOptions == null) { content = WebResponseContent.Instance.Error("立即执行计划任务失败:未找到该任务计划,任务计划:" + jobName); }
                else { content = scheduler.ExecuteJobAsync(JobOptions).Result; }
            }
            catch (Exception ex)
            {
                // Only Message is overwritten in the handler, so the result keeps the status of
                // the freshly built content object.
                content.Message = "立即执行计划任务失败:【" + ex.Message + "】";
            }
            return content;
        }

        #endregion



        public static PageGridData<TaskInfoDto> GetPageData()
        {
            try
            {
                List<TaskInfoDto> taskInfoDtos = new List<TaskInfoDto>();
                //获取定时任务和详细信息

                if (jobs.FirstOrDefault()==null)
                {
                    // Same empty-cache reload as GetTaskStaus, so paging works before any connect
                    // has filled the cache.
                    jobs = VV_DispatchRepository.Instance.FindJobOptions(x => true);
                }


                for (int i = 0; i < jobs.Count; i++)
                {
                    List<TaskInfoDto> temp = new List<TaskInfoDto>();
                    // Without a scheduler, the row shows the connect text ConnectServer stored on
                    // the cached job, and IsConnected is always false.
                    if (scheduler == null) { temp = new List<TaskInfoDto>() { new TaskInfoDto { JobId = jobs[i].JobName.ObjToString(),JobGroup=jobs[i].JobGroup,TriggerId="", TriggerGroup="", TriggerStatus="不存在" ,PLCConnetState=jobs[i].PLCConnectState,IsConnected=false}};}
                    else
                    {
                        // With a scheduler, each returned row is marked connected by matching its
                        // JobId to a client's PLCName. No match, or a null Clients list, gives
                        // false.
                        temp = scheduler.GetTaskStaus(jobs[i]).Result;
                        if (Clients != null)
                        {
                            for (int j = 0; j < temp.Count; j++)
                            {
                                temp[j].IsConnected = Clients.Where(x => x.PLCName == temp[j].JobId).FirstOrDefault()?.IsConnected ?? false;
                            }
                        }
                    }
                    taskInfoDtos.AddRange(temp);
                }
                // total is the row count. All rows are returned in one page, with no slicing.
                return new PageGridData<TaskInfoDto>() { rows = taskInfoDtos.ToList(), total = taskInfoDtos?.Count ?? 0 };
            }
            catch (Exception ex)
            {
                // On failure the grid gets null rows, total 0, status 404 and the exception text
                // as msg.
                return new PageGridData<TaskInfoDto>() { rows = null, total = 0, status = 404, msg = ex.Message };
            }

        }

        /// <summary>
        /// 获取任务详细信息
        /// </summary>
        /// <param name="jobName"></param>
        /// <returns></returns>
        public static JobOptions GetJobOptions(string jobName)
        {

            // Returns null when no cached job has this name. The cache may be empty if no connect
            // or status query has loaded it yet.
            return jobs.Where(x => x.JobName == jobName).FirstOrDefault();
        }


        #region AGV对接MES      
        /// <summary>
        /// 上料下料口：更新物料信息
        /// </summary>
        public static ResultMaterstateUp Updatestockstate(MESupdateMaterStateRequest request)
        {
            // The start log comes before the guard, so rejected concurrent calls are logged too.
            WriteLog.Info("更新物料信息MES调我们的接口").Write("开始，缓存架编号：" + request.Devid + "\t物料条码：" + request.BarCode + "\t物料状态：" + request.MaterialStatus + "\t" + DateTime.Now, "更新物料信息");
            // Exchange returns the previous value: only the caller that changes 0 to 1 enters. A
            // call arriving while one is running gets "请勿重复调用" right away instead of waiting.
            if (Interlocked.Exchange(ref _MESCallLock, 1) == 0)//原子锁
            {
                ResultMaterstateUp result = new ResultMaterstateUp();
                try
                {
                    // One VOLContext is shared by the three repositories, so their changes join
                    // the transaction opened by the location repository.
                    VOLContext db = new VOLContext();
                    IRepositories.Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(db);
                    IRepositories.Ibill_group_stockRepository groupRepository = new bill_group_stockRepository(db);
                    IRepositories.Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(db);
                    WebResponseContent content = new WebResponseContent();
                    content = locRepository.DbContextBeginTransaction(() =>
                    {
                        // The cache-rack code may match either the location's down_code or its
                        // upper_code.
                        base_ware_location location = locRepository.FindFirst(v => (v.down_code == request.Devid || v.upper_code == request.Devid));
                        if (string.IsNullOrEmpty(request.MaterialStatus))
                        {
                            throw new Exception("物料状态不能为空");
                        }
                        // Any AGV task whose start address is either code of this location blocks
                        // the binding, and the call reports Code 1.
                        if (agvRepository.FindFirst(f=>f.agv_fromaddress== location.upper_code || f.agv_fromaddress==location.down_code) != null)
                        {
                            result.Message = "该货位有正在进行的任务，不能绑定";
                            result.Code = 1;
                            MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result.Code, result.Message);
                            WriteLog.Info("更新物料信息MES调我们的接口").Write("异常，缓存架编码：" + request.Devid + "\t反馈结果" + result.Code + "\t反馈信息" + result.Message + "\t" + DateTime.Now, "更新物料信息");
                            return WebResponseContent.Instance.Error(result.Message);
                        }
                        // The newest group-stock record at this location, by created_time, decides
                        // between creating a record and updating one.
                        bill_group_stock agb = groupRepository.Find(v => v.location_id == location.id).OrderByDescending(v => v.created_time).FirstOrDefault();
                        // The material type is the third '*'-separated field of the barcode. For
                        // example, "A*B*C*D" gives "C". A barcode with fewer than three fields
                        // throws here and the call reports Code 1.
                        string materialType = request.BarCode.Split('*')[2];
                        // No record at this location yet: a new one is created with the first-time
                        // flag set.
                        if (agb == null)
                        {
                            bill_group_stock a = new bill_group_stock()
                            {
                                first_tb = 1,//首次条标记
                                BarCode = request.BarCode,
                                created_time = DateTime.Now,
                                created_user = "admin",
                                stock_id = Guid.NewGuid(),
                                location_id = location.id,
                                MaterialType = materialType,
                                MaterialStatus = request.MaterialStatus,
                                updated_time = DateTime.Now,
                                updated_user = "admin",
                            };
                            #region 判断物料在那个设备处要修改状态                           
                            // For a JJK rack the process status fields are blanked. Otherwise each
                            // status field gets the reported status only when the rack code
                            // contains its tag, and "nou" otherwise. For example, a code
                            // containing "GY" sets GY_Status and leaves TB, FQ and QX at "nou".
                            if (request.Devid.Contains("JJK"))
                            {
                                a.FQ_Status = "";
                                a.GY_Status = "";
                                a.QX_Status = "";
                                a.FQ_Status =  "";
                            }
                            else
                            {
                                a.TB_Status = request.Devid.Contains("TB") ? request.MaterialStatus : "nou";
                                a.GY_Status = request.Devid.Contains("GY") ? request.MaterialStatus : "nou";
                                a.FQ_Status = (request.Devid.Contains("FQ") || request.Devid.Contains("ZZLJ"))  ? request.MaterialStatus : "nou";
                                a.QX_Status = request.Devid.Contains("QX") ? request.MaterialStatus : "nou";
                            }
                            #endregion
                            groupRepository.Add(a, true);

                            // The location is marked in stock once the record exists.
                            location.location_state = LocationStateEnum.InStock.ToString();
                            locRepository.Update(location, true);
                            // Up to ten passes re-read the record by barcode. Each pass fills an
                            // empty location_id and replaces a "nou" MaterialStatus, and the loop
                            // stops at the first pass where the status is not "nou". For example,
                            // a first read showing "OK" ends after one pass.
                            for (int i = 0; i < 10; i++)
                            {
                                bill_group_stock bill_Group_Stock_Entity = groupRepository.FindFirst(f => f.BarCode == request.BarCode);
                                WriteLog.Info("货位id").Write(request.Devid + "\t" + bill_Group_Stock_Entity.location_id.ToString() + "\t" + bill_Group_Stock_Entity.BarCode + "\t" + bill_Group_Stock_Entity.MaterialStatus + "\t" + DateTime.Now, "货位id");
                                if (string.IsNullOrEmpty(bill_Group_Stock_Entity.location_id.ToString()))
                                {
                                    bill_Group_Stock_Entity.location_id = location.id;
                                    groupRepository.Update(bill_Group_Stock_Entity, true);
                                }
                                if (bill_Group_Stock_Entity.MaterialStatus == "nou")
                                {
                                    bill_Group_Stock_Entity.MaterialStatus = request.MaterialStatus;
                                    groupRepository.Update(bill_Group_Stock_Entity, true);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            #region 判断物料在那个设备处要修改状态
                            // Which status field receives the reported status depends on the
                            // location's equipment type and area. For example, a QXHCJ rack writes
                            // TB_Status in ZJSL but GY_Status in FJSL. An unmatched type changes
                            // no status field.
                            if (location.equipment_type == "TBHCJ")
                            {
                                agb.TB_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "GYHCJ" && location.area == "FJSL")
                            {
                                agb.TB_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "GYHCJ" && location.area == "ZJSL")
                            {
                                agb.QX_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "QXHCJ" && location.area == "FJSL")
                            {
                                agb.GY_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "QXHCJ" && location.area == "ZJSL")
                            {
                                agb.TB_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "FQHCJ" && location.area == "FJSL")
                            {
                                agb.QX_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "FQHCJ" && location.area == "ZJSL")
                            {
                                agb.GY_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "ZZLJ")
                            {
                                agb.FQ_Status = request.MaterialStatus;
                            }
                            else if (location.equipment_type == "JJK")
                            {
                                //注液后打码拍照为OK，回库AGV状态改变，状态可以改变，不然状态不会改变
                                agb.TB_Status = "";
                                agb.FQ_Status = "";
                                agb.QX_Status = "";
                                agb.GY_Status = "";                              
                            }
                            #endregion
                            // Rebinding the same barcode is reported with Code 0 and a warning,
                            // but the record is still updated below. A different barcode replaces
                            // the stored one.
                            if (agb.BarCode == request.BarCode)
                            {
                                result.Message = "请不要重复绑定该物料";
                                result.Code = 0;
                                MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result.Code, result.Message);
                            }
                            else
                            {
                                agb.BarCode = request.BarCode;
                            }
                            agb.MaterialStatus = request.MaterialStatus;

                            agb.MaterialType = materialType;

                            agb.location_id = location.id;

                            // created_time is reset so this record stays the newest one at the
                            // location for the lookup by created_time.
                            agb.created_time = DateTime.Now;

                            agb.updated_time = DateTime.Now;

                            groupRepository.Update(agb, true);

                            // Same ten-pass re-read as in the create branch. The barcode lookup
                            // may return any record carrying this barcode, not only the one just
                            // updated.
                            for (int i = 0; i < 10; i++)
                            {
                                bill_group_stock bill_Group_Stock_Entity = groupRepository.FindFirst(f => f.BarCode == request.BarCode);
                                WriteLog.Info("货位id").Write(request.Devid + "\t" + bill_Group_Stock_Entity.location_id.ToString() + "\t" + bill_Group_Stock_Entity.BarCode + "\t" + bill_Group_Stock_Entity.MaterialStatus + "\t" + DateTime.Now, "货位id");
                                if (string.IsNullOrEmpty(bill_Group_Stock_Entity.location_id.ToString()))
                                {
                                    bill_Group_Stock_Entity.location_id = location.id;
                                    groupRepository.Update(bill_Group_Stock_Entity, true);
                                }
                                if (bill_Group_Stock_Entity.MaterialStatus == "nou")
                                {
                                    bill_Group_Stock_Entity.MaterialStatus = request.MaterialStatus;
                                    groupRepository.Update(bill_Group_Stock_Entity, true);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            location.location_state = LocationStateEnum.InStock.ToString();

                            locRepository.Update(location, true);
                        }
                        // Only ZJSL and FJSL locations get a PLC reply, through that side's
                        // "1号AGV" client. Other areas end with no PLC write.
                        if (location.area == "ZJSL")
                        {

                            PLCClient plcClient = Clients.Find(v => v.PLCName == "正极1号AGV");
                            // A missing client ends the transaction with an error, which the outer
                            // code rethrows, so the call reports Code 1.
                            if(plcClient== null)
                            {
                                result.Message = "正极1号AGVplc未连接上";
                                result.Code = 1;
                                MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result.Code, result.Message);
                                return WebResponseContent.Instance.Error(result.Message);
                            }
                            // "OK" writes to MesRes_1 and any other status writes to MesRes_0.
                            // Both use the rack code as address and the value 1.
                            if (request.MaterialStatus == "OK")
                            {
                                plcClient.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_1), request.Devid, 1);
                            }
                            else
                            {
                                plcClient.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_0), request.Devid, 1);
                            }

                        }
                        else if (location.area == "FJSL")
                        {
                            PLCClient plcClient = Clients.Find(v => v.PLCName == "负极1号AGV"); 
                            if (plcClient == null)
                            {
                                result.Message = "负极1号AGVplc未连接上";
                                result.Code = 1;
                                MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result.Code, result.Message);
                                return WebResponseContent.Instance.Error(result.Message);
                            }
                            if (request.MaterialStatus == "OK")
                            {
                                plcClient.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_1), request.Devid, 1);
                            }
                            else
                            {
                                plcClient.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_0), request.Devid, 1);
                            }
                        }
                        //上料完成

                        result.Code = 0;
                        return WebResponseContent.Instance.OK();

                    });
                    // A transaction that returned an error is turned into an exception so the
                    // handler below logs it, reports it to MES and sets Code 1.
                    if (!content.Status)
                    {
                        throw new Exception(content.Message);
                    }
                    WriteLog.Info("更新物料信息MES调我们的接口").Write("结束，缓存架编码：" + request.Devid + "\t物料条码" + request.BarCode + "\t物料状态" + request.MaterialStatus + "\t反馈结果" + result.Code + "\t反馈信息" + result.Message + "\t" + DateTime.Now, "更新物料信息");
                    return result;
                }
                catch (Exception error)
                {
                    result.Message = error.Message;
                    result.Code = 1;
                    MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result.Code, result.Message);
                    WriteLog.Info("更新物料信息MES调我们的接口").Write("异常，缓存架编码：" + request.Devid + "\t物料条码" + request.BarCode + "\t物料状态" + request.MaterialStatus + "\t反馈结果" + result.Code + "\t反馈信息" + result.Message + "\t" + DateTime.Now, "更新物料信息");
                }
                finally
                {
                    // The guard is released on every exit from the try block, including returns
                    // and exceptions, so one failure never blocks later calls.
                    Interlocked.Exchange(ref _MESCallLock, 0);
                }
                return result;
            }
            else
            {
                // Concurrent call: nothing is read or written, and the rejection is reported to
                // MES with Code 1.
                ResultMaterstateUp result1 = new ResultMaterstateUp();
                result1.Message = "请勿重复调用";
                result1.Code = 1;
                MESAPIInvoke.GetInterfaceInfo("Updatestockstate", "物料条码：" + request.BarCode, request.Devid, result1.Code, result1.Message);
                WriteLog.Info("更新物料信息MES调我们的接口").Write("异常，缓存架编码：" + request.Devid + "\t物料条码" + request.BarCode + "\t物料状态" + request.MaterialStatus + "\t反馈结果" + result1.Code + "\t反馈信息" + result1.Message + "\t" + DateTime.Now, "更新物料信息");
                return result1;
            }
        }
        #endregion


        #region  查询缓存架物料信息
        public static List<ResultLocationState> GetLocationState(string Devid)
        {
            List<ResultLocationState> listResult = new List<ResultLocationState>();
            try
            {
                // With a rack code, exactly one entry is expected. A missing location or stock
                // record throws, and the empty handler returns an empty list.
                if (Devid != null)
                {
                    base_ware_location IdList = base_ware_locationRepository.Instance.FindFirst(v => v.down_code == Devid || v.upper_code == Devid);
                    bill_group_stock stock = bill_group_stockRepository.Instance.FindFirst(v => v.location_id == IdList.id);
                    ResultLocationState result = new ResultLocationState();
                    result.BarCode = stock.BarCode;
                    result.MaterialStatus = stock.MaterialStatus;
                    result.MaterialType = stock.MaterialType;
                    result.Devid = Devid;
                    listResult.Add(result);
                }
                else
                {
                    // Without a code, every location gets an entry keyed by its down_code, whether
                    // or not it holds stock.
                    List<base_ware_location> IdList = base_ware_locationRepository.Instance.Find(v => true).ToList();
                    for (int i = 0; i < IdList.Count; i++)
                    {
                        ResultLocationState result = new ResultLocationState();
                        // FindFirst takes any stock record at the location, with no ordering by
                        // created_time as Updatestockstate uses.
                        bill_group_stock stock = bill_group_stockRepository.Instance.FindFirst(v => v.location_id == IdList[i].id);
                        if (stock != null)
                        {
                            result.BarCode = stock.BarCode;
                            result.MaterialStatus = stock.MaterialStatus;
                            result.MaterialType = stock.MaterialType;
                            result.Devid = IdList[i].down_code;
                        }
                        else
                        {
                            // A location without stock gets empty barcode, status and type, so the
                            // list length always equals the location count.
                            result.BarCode = "";
                            result.MaterialStatus = "";
                            result.MaterialType = "";
                            result.Devid = IdList[i].down_code;
                        }

                        listResult.Add(result);
                    }
                }
            }
            catch (Exception)
            {

            }
            // An exception mid-loop returns the entries built so far, with no error indication.
            return listResult;
        }

        #endregion


        #region 卷绕二期物料上料
        /// <summary>
        /// 1U1L   卷绕上料
        /// </summary>
        /// <returns></returns>
        public static ResultMaterstateUp Uprequest(UpThreerequest request)
        {
            //上下物料对接语言
            VOLContext db = new VOLContext();
            ResultMaterstateUp result = new ResultMaterstateUp();
            IRepositories.Idt_task_numberRepository task_NumberRepository = new dt_task_numberRepository(db);//注入
            dt_task_numberService numberService = new dt_task_numberService(task_NumberRepository);
            IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(db);
            IRepositories.Ibase_routing_tableRepository routingTableRepository = new base_routing_tableRepository(db);
            IRepositories.Ibill_pda_groupdiskRepository diskRepository = new bill_pda_groupdiskRepository(db);
            IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(db);
            IRepositories.IJROutBindRepository jRRepository = new JROutBindRepository(db);
            IRepositories.Ibill_group_stockRepository stockRepository = new bill_group_stockRepository(db);
            try
            {
                WriteLog.Info("卷绕上料").Write("开始，请求：" + request.Uprequest + "\t设备编号：" + request.UpequipNo + "\t工单号：" + request.UpbatchNo + DateTime.Now, "卷绕上料");
                // Only request value "1" acts. Any other value returns a result that nothing has
                // set.
                if (request.Uprequest == "1")
                {
                    // The "正极2号AGV" client is used to read the request bits for both the ZJSL and
                    // FJSL machine groups below.
                    PLCClient plcClient = Clients.Find(v => v.PLCName == "正极2号AGV");

                    // A machine that already has an AGV task heading to it is skipped, and the
                    // result is returned unset.
                    if (agvtaskRepository.FindFirst(f => f.agv_toaddress == request.UpequipNo) == null)
                    {
                        string upstate = null;
                        // Four fixed groups of ten machine codes decide which SupplyTask variable
                        // is read. A code in no group leaves upstate null, bool.Parse then throws,
                        // and the handler reports Code 1.
                        if (request.UpequipNo == "ZJSL-JRSB003" || request.UpequipNo == "ZJSL-JRSB007" || request.UpequipNo == "ZJSL-JRSB010" || request.UpequipNo == "ZJSL-JRSB014" || request.UpequipNo == "ZJSL-JRSB019" || request.UpequipNo == "ZJSL-JRSB023" || request.UpequipNo == "ZJSL-JRSB026" || request.UpequipNo == "ZJSL-JRSB030" || request.UpequipNo == "ZJSL-JRSB035" || request.UpequipNo == "ZJSL-JRSB039")
                        {
                            upstate = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.SupplyTask_0), request.UpequipNo).ToString();
                        }
                        else if (request.UpequipNo == "ZJSL-JRSB004" || request.UpequipNo == "ZJSL-JRSB008" || request.UpequipNo == "ZJSL-JRSB009" || request.UpequipNo == "ZJSL-JRSB013" || request.UpequipNo == "ZJSL-JRSB020" || request.UpequipNo == "ZJSL-JRSB024" || request.UpequipNo == "ZJSL-JRSB025" || request.UpequipNo == "ZJSL-JRSB029" || request.UpequipNo == "ZJSL-JRSB036" || request.UpequipNo == "ZJSL-JRSB040")
                        {
                            upstate = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.SupplyTask_1), request.UpequipNo).ToString();

                        }

                        else if (request.UpequipNo == "FJSL-JRSB001" || request.UpequipNo == "FJSL-JRSB005" || request.UpequipNo == "FJSL-JRSB012" || request.UpequipNo == "FJSL-JRSB016" || request.UpequipNo == "FJSL-JRSB017" || request.UpequipNo == "FJSL-JRSB021" || request.UpequipNo == "FJSL-JRSB028" || request.UpequipNo == "FJSL-JRSB032" || request.UpequipNo == "FJSL-JRSB033" || request.UpequipNo == "FJSL-JRSB037")
                        {
                            upstate = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.SupplyTask_2), request.UpequipNo).ToString();

                        }

                        else if (request.UpequipNo == "FJSL-JRSB002" || request.UpequipNo == "FJSL-JRSB006" || request.UpequipNo == "FJSL-JRSB011" || request.UpequipNo == "FJSL-JRSB015" || request.UpequipNo == "FJSL-JRSB018" || request.UpequipNo == "FJSL-JRSB022" || request.UpequipNo == "FJSL-JRSB027" || request.UpequipNo == "FJSL-JRSB031" || request.UpequipNo == "FJSL-JRSB034" || request.UpequipNo == "FJSL-JRSB038")
                        {
                            upstate = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.SupplyTask_3), request.UpequipNo).ToString();

                        }
                        WriteLog.Info("卷绕上料口请求").Write(request.UpequipNo + "\t" + upstate + DateTime.Now, "卷绕上料口请求");
                        // The PLC value must be the text "True" or "False". Other text throws, and
                        // the handler reports Code 1.
                        if (bool.Parse(upstate))
                        {
                            // fromaddress "nou" and the "daiding" barcode are stored as given, and
                            // the state is WaitStockOut. Because the destination contains "JR", a
                            // later OutStockMaterBind with this task number takes its JR branch.
                            dt_agvtask task = new dt_agvtask()
                            {
                                agv_barcode = "",
                                agv_code = "正极2号AGV",
                                agv_createtime = DateTime.Now,
                                agv_fromaddress = "nou",
                                agv_grade = 1,
                                agv_materbarcode = "daiding",
                                agv_qty = 1,
                                agv_tasknum = "KH-" + numberService.GetTaskNumber(task_NumberRepository, 1),
                                agv_taskstate = "WaitStockOut",
                                agv_tasktype = "TaskType_Outbound",
                                agv_toaddress = request.UpequipNo,
                                agv_userid = "WCS",
                                agv_worktype = 1,
                                agv_materielid = request.UpbatchNo,
                            };
                            // These two stations are offered to MES as sources for the material
                            // request.
                            List<string> nestStockArea = new List<string>
                            {
                                "ZJXL-FBT001", "ZJXL-FBT002"
                            };
                            //需要去调用MES要料接口
                            //后面获取MES的反馈
                            //只有成功去下发任务且添加料的料单信息
                            MESback Result = MESAPIInvoke.OutNeedStosk(task.agv_tasknum, nestStockArea, 4, request.UpbatchNo, "", task.agv_toaddress);//一次料出库 
                            // A null reply or a positive Code ends with Code 1 and MES's message,
                            // and no task is stored.
                            if (Result == null || Result.Code > 0) { result.Code = 1; result.Message = Result?.Message; WriteLog.Info("卷绕上料").Write(request.UpequipNo + "要料失败" + Result?.Message + "\t" + DateTime.Now, "卷绕上料"); return result; }
                            agvtaskRepository.Add(task, true);
                            result.Code = 0;
                            // MaterialType in the reply carries the work-order number, and BarCode
                            // stays null because no roll is bound yet.
                            result.MaterialType = request.UpbatchNo;// 物料类型
                            result.BarCode = null; // 物料条码
                            WriteLog.Info("卷绕上料").Write("结束，任务号：" + task.agv_tasknum + "\t请求：" + request.Uprequest + "\t设备编号：" + request.UpequipNo + "\t工单号：" + request.UpbatchNo + "\t" + DateTime.Now, "卷绕上料");
                        }
                        else
                        {
                            // A request bit of False is a refusal with Code 1, and the bit's text
                            // is put in the message.
                            result.Code = 1;
                            result.Message = "上料口请求是：" + upstate;
                            WriteLog.Info("卷绕上料").Write("结束，请求：" + request.Uprequest + "\t设备编号：" + request.UpequipNo + "\t工单号：" + request.UpbatchNo + "\t上料口请求:" + upstate + DateTime.Now, "卷绕上料");
                            return result;
                        }

                    }
                }
            }

            catch (Exception ex)
            {
                // Only failures are reported through GetInterfaceInfo. The success path above just
                // logs.
                result.Code = 1;
                result.Message = ex.Message;
                WriteLog.Info("卷绕上料").Write("异常，请求：" + request.Uprequest + "\t设备编号：" + request.UpequipNo + "\t工单号：" + request.UpbatchNo + "\t反馈结果：" + result.Code + "\t反馈信息：" + result.Message + "\t" + DateTime.Now, "卷绕上料");
                MESAPIInvoke.GetInterfaceInfo("Uprequest", request.Uprequest, request.UpequipNo, result.Code, result.Message);

            }

            return result;
        }

        #endregion
        /// <summary>
        /// 3.2 入库物料确认搬走
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static ResultMaterstateUp InStockMaterMove(MEStockMaterMoveRequest request)
        {
            VOLContext db = new VOLContext();
            ResultMaterstateUp result = new ResultMaterstateUp();
            IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(db);
            IRepositories.Ibill_group_stockRepository stockRepository = new bill_group_stockRepository(db);
            try
            {
                WriteLog.Info("入库物料确认搬走MES调我们的接口").Write("开始,缓存架编号:" + request.Devid + "\t物料类型："+request.MaterialType+"\t"+DateTime.Now, "入库物料确认搬走");
                // The rack code may match either level code of a location.
                base_ware_location location = locationRepository.FindFirst(v => v.upper_code == request.Devid || v.down_code == request.Devid);


                // An unknown rack still counts as success, Code 0, with nothing changed.
                if (location == null)
                {
                    //上半层无货则返回用户
                    result.Code = 0;
                    MESAPIInvoke.GetInterfaceInfo("InStockMaterMove", "物料类型："+ request.MaterialType, request.Devid, result.Code, result.Message);
                    WriteLog.Info("入库物料确认搬走MES调我们的接口结束").Write("结束,缓存架编号:" + request.Devid + "\t物料类型：" + request.MaterialType + "\t反馈结果："+result.Code+"\t反馈信息" + result.Message + "\t" + DateTime.Now, "入库物料确认搬走");
                    return result;
                }
                // The location is emptied before the stock lookup, so it stays emptied even when
                // no matching stock is found below.
                location.location_state = LocationStateEnum.NoStock.ToString();//已出库状态

                locationRepository.Update(location, true);//更新货位的状态


                // The stock must match both the material type and this location. Another type at
                // the same rack is left alone.
                bill_group_stock stock = stockRepository.FindFirst(v => v.MaterialType == request.MaterialType && v.location_id == location.id);

                if (stock == null)
                {
                    //正常数据不会为空，为空就已经出了问题
                    result.Code = 0;
                    MESAPIInvoke.GetInterfaceInfo("InStockMaterMove", "物料类型："+request.MaterialType, request.Devid, result.Code, result.Message);
                    WriteLog.Info("入库物料确认搬走MES调我们的接口结束").Write("结束,缓存架编号:" + request.Devid + "\t物料类型：" + request.MaterialType + "\t反馈结果："+result.Code+"\t反馈信息" + result.Message + "\t" + DateTime.Now, "入库物料确认搬走");
                    return result;
                }

                // The stock record is detached from the location, not deleted, so its barcode and
                // statuses remain searchable.
                stock.location_id = null;
                stockRepository.Update(stock, true);

                result.Code = 0;
                MESAPIInvoke.GetInterfaceInfo("InStockMaterMove", "物料类型：" + request.MaterialType, request.Devid, result.Code, result.Message);
                WriteLog.Info("入库物料确认搬走MES调我们的接口结束").Write("结束,缓存架编号:" + request.Devid + "\t物料类型："+request.MaterialType+"\t反馈结果：" + result.Code + "\t反馈信息" + result.Message + "\t" + DateTime.Now, "入库物料确认搬走");

            }
            catch (Exception ex)
            {
                result.Code = 1;
                result.Message = ex.Message;
                MESAPIInvoke.GetInterfaceInfo("InStockMaterMove", "物料类型：" + request.MaterialType, request.Devid, result.Code, result.Message);
                WriteLog.Info("入库物料确认搬走MES调我们的接口异常").Write("异常,缓存架编号:" + request.Devid + "\t物料类型：" + request.MaterialType + "\t反馈结果：" + result.Code + "\t反馈信息" + result.Message + "\t" + DateTime.Now, "入库物料确认搬走");
            }
            return result;

        }

        /// <summary>
        /// Shared across OutStockMaterBind calls. true means no empty-pallet request is pending. A
        /// failed empty-pallet attempt sets it to false and stores that material type in the field
        /// below, and only a later request of that type, or any empty-pallet request while choose
        /// is true, retries the conveyor checks.
        /// </summary>
        public static bool choose = true;
        public static string type = "";
        /// <summary>
        /// 4.1 出库物料绑定
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static ResultMaterstateUp OutStockMaterBind(MEStockMaterBindRequest request)
        {
            VOLContext context = new VOLContext();
            ResultMaterstateUp result = new ResultMaterstateUp();
            IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(context);
            IRepositories.Ibill_group_stockRepository stockRepository = new bill_group_stockRepository(context);
            IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(context);//注入
            IRepositories.Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(context);
            IRepositories.IJROutBindRepository jrRepository = new JROutBindRepository(context);
            dt_task_numberService numberService = new dt_task_numberService(tasknumberRep);
            try
            {
                WriteLog.Info("出库物料绑定MES调我们的接口").Write("开始，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t" + choose + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");

                // With no task number, a new AGV task is created from PLC conditions. With one,
                // material is bound to an existing task.
                if (string.IsNullOrEmpty(request.TaskID))
                {
                    dt_agvtask agvtask = new dt_agvtask();
                    // The empty-pallet branch reads the "正极提升机" client for both polarities, using
                    // its PLCDescroption as the address.
                    if (request.MaterialType == "空托盘")
                    {
                        PLCClient plcClient = Clients.Find(v => v.PLCName == "正极提升机");
                        // The Z side is tested first. When the gate below is closed, control falls
                        // through to the F test and then out of the method with a result nothing
                        // has set.
                        if (request.Devid.Contains("Z"))
                        {
                            if (choose || type == "空托盘")
                            {
                                // Only the exact text "False" counts as no return-line request.
                                // Any other value goes on to the logistics-line check.
                                string result3 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleTask_tuopai2_0), plcClient.PLCDescroption).ToString();
                                WriteLog.Info("空盘回流线的请求").Write("正极：" + result3 + "物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + DateTime.Now, "空盘回流线的请求");
                                // On refusal, the pending type is remembered so later requests of
                                // other types stay blocked until this type succeeds.
                                if (result3 == "False")
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "正极空盘回流线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");

                                    return result;
                                }
                                // The logistics-line request bit is also sent to GetEquipmentInfo,
                                // then parsed with bool.Parse. Non-boolean text throws to the
                                // handler.
                                string endState = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_0), plcClient.PLCDescroption).ToString();
                                SchedulerExecuteBase.GetEquipmentInfo("WLX002", "正极物流线上料请求:" + endState, "", "", "");
                                if (bool.Parse(endState))
                                {
                                    // The first two characters of CacheDevid pick the destination
                                    // line. A value shorter than two characters throws. A prefix
                                    // other than ZJ or FJ keeps the empty task built before the
                                    // branch, with no addresses.
                                    if (request.CacheDevid.Substring(0, 2) == "ZJ")
                                    {
                                        // An existing task to the same line blocks a second one,
                                        // and the refusal is remembered like the others.
                                        if (agvtaskRepository.FindFirst(f => f.agv_toaddress == "ZJSL-WLX002") != null)
                                        {
                                            // 请求不为空时AGV有任务等待任务,保存选择
                                            choose = false;
                                            type = request.MaterialType;
                                            result.Code = 1;
                                            result.Message = "AGV有正极物流线的任务";
                                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                            return result;
                                        }
                                        agvtask = new dt_agvtask
                                        {
                                            agv_fromaddress = "ZJXL-KPHLX001",
                                            agv_toaddress = "ZJSL-WLX002",
                                        };

                                    }
                                    else if (request.CacheDevid.Substring(0, 2) == "FJ")
                                    {
                                        if (agvtaskRepository.FindFirst(f => f.agv_toaddress == "FJSL-WLX002") != null)
                                        {
                                            // 请求不为空时AGV有任务等待任务,保存选择
                                            choose = false;
                                            type = request.MaterialType;
                                            result.Code = 1;
                                            result.Message = "AGV有负极物流线的任务";
                                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                            return result;
                                        }
                                        agvtask = new dt_agvtask
                                        {
                                            agv_fromaddress = "ZJXL-KPHLX001",
                                            agv_toaddress = "FJSL-WLX002",
                                        };
                                    }

                                    // The common fields are filled whichever line was chosen. The
                                    // AGV code is "负极2号AGV" for both destinations, and worktype 2
                                    // marks a pallet move.
                                    agvtask.agv_materielid = request.MaterialType;
                                    agvtask.agv_qty = 1;
                                    agvtask.agv_tasknum = "KH-" + numberService.GetTaskNumber(tasknumberRep, 1);
                                    agvtask.agv_grade = 1;
                                    agvtask.agv_materbarcode = "";
                                    agvtask.agv_barcode = "";
                                    agvtask.agv_code = "负极2号AGV";
                                    agvtask.agv_createtime = DateTime.Now;
                                    agvtask.agv_taskstate = "Create";
                                    agvtask.agv_tasktype = "TaskType_Outbound";
                                    agvtask.agv_userid = "WCS";
                                    agvtask.agv_worktype = 2;
                                    agvtaskRepository.Add(agvtask, true);
                                    // 请求完成正常处理,保存选择
                                    choose = true;
                                    type = "";
                                    result.Code = 0;
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                else
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "物流线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                // Every path inside the gate returns here, so the F test below
                                // runs only when this gate was closed or the code has no "Z".
                                return result;
                            }
                        }

                        if (request.Devid.Contains("F"))
                        {
                            if (choose || type == "空托盘")
                            {
                                // The F side mirrors the Z side with the "_1" variables and source
                                // FJXL-KPHLX001.
                                string result4 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleTask_tuopai2_1), plcClient.PLCDescroption).ToString();
                                WriteLog.Info("空盘回流线的请求").Write("负极：" + result4 + "物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + DateTime.Now, "空盘回流线的请求");

                                if (result4 == "False")
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "负极空盘回流线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");

                                    return result;
                                }
                                string endState = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_1), plcClient.PLCDescroption).ToString();
                                SchedulerExecuteBase.GetEquipmentInfo("WLX002", "负极物流线上料请求:" + endState, "", "", "");
                                if (bool.Parse(endState))
                                {
                                    if (request.CacheDevid.Substring(0, 2) == "ZJ")
                                    {
                                        if (agvtaskRepository.FindFirst(f => f.agv_toaddress == "ZJSL-WLX002") != null)
                                        {
                                            // 请求不为空时AGV有任务等待任务,保存选择
                                            choose = false;
                                            type = request.MaterialType;
                                            result.Code = 1;
                                            result.Message = "AGV有正极物流线的任务";
                                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                            return result;
                                        }

                                        agvtask = new dt_agvtask
                                        {
                                            agv_fromaddress = "FJXL-KPHLX001",
                                            agv_toaddress = "ZJSL-WLX002",
                                        };

                                    }
                                    else if (request.CacheDevid.Substring(0, 2) == "FJ")
                                    {
                                        if (agvtaskRepository.FindFirst(f => f.agv_toaddress == "FJSL-WLX002") != null)
                                        {
                                            // 请求不为空时AGV有任务等待任务,保存选择
                                            choose = false;
                                            type = request.MaterialType;
                                            result.Code = 1;
                                            result.Message = "AGV有负极物流线的任务";
                                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                            return result;
                                        }

                                        agvtask = new dt_agvtask
                                        {
                                            agv_fromaddress = "FJXL-KPHLX001",
                                            agv_toaddress = "FJSL-WLX002",
                                        };
                                    }

                                    agvtask.agv_materielid = request.MaterialType;
                                    agvtask.agv_qty = 1;
                                    agvtask.agv_tasknum = "KH-" + numberService.GetTaskNumber(tasknumberRep, 1);
                                    agvtask.agv_grade = 1;
                                    agvtask.agv_materbarcode = "";
                                    agvtask.agv_barcode = "";
                                    agvtask.agv_code = "负极2号AGV";
                                    agvtask.agv_createtime = DateTime.Now;
                                    agvtask.agv_taskstate = "Create";
                                    agvtask.agv_tasktype = "TaskType_Outbound";
                                    agvtask.agv_userid = "WCS";
                                    agvtask.agv_worktype = 2;
                                    agvtaskRepository.Add(agvtask, true);
                                    // 请求完成正常处理,保存选择
                                    choose = true;
                                    type = "";
                                    result.Code = 0;
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                else
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "物流线没有请求 ";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");

                                }
                                return result;
                            }
                        }
                    }
                    else if (request.MaterialType == "隔膜空托盘")
                    {
                        PLCClient plcClient = Clients.Find(v => v.PLCName == "正极提升机");
                        if (request.Devid.Contains("Z"))
                        {
                            if (choose || type == "隔膜空托盘")
                            {
                                // The separator empty-pallet branch shares the Z-side return-line
                                // bit with plain empty pallets but has its own gate type.
                                string result3 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleTask_tuopai2_0), plcClient.PLCDescroption).ToString();
                                WriteLog.Info("空盘回流线的请求").Write("正极：" + result3 + "物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + DateTime.Now, "空盘回流线的请求");

                                if (result3 == "False")
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "正极空盘回流线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                    return result;
                                }
                                string endState = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_4), plcClient.PLCDescroption).ToString();
                                string request2 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_6), plcClient.PLCDescroption).ToString();
                                // Both the MiddleMove_4 bool and the MiddleMove_6 integer must
                                // hold, the integer exactly 1. A non-integer throws. Unlike the
                                // plain empty-pallet branch, no check for an existing task to the
                                // separator line is made.
                                if (bool.Parse(endState) && int.Parse(request2) == 1)
                                {
                                    //隔膜缓存线
                                    agvtask = new dt_agvtask
                                    {
                                        agv_fromaddress = "ZJXL-KPHLX001",
                                        agv_toaddress = "GMSL-LJHCX001",
                                    };
                                    agvtask.agv_materielid = request.MaterialType;
                                    agvtask.agv_qty = 1;
                                    agvtask.agv_tasknum = "KH-" + numberService.GetTaskNumber(tasknumberRep, 1);
                                    agvtask.agv_grade = 1;
                                    agvtask.agv_materbarcode = "";
                                    agvtask.agv_barcode = "";
                                    agvtask.agv_code = "负极2号AGV";
                                    agvtask.agv_createtime = DateTime.Now;
                                    agvtask.agv_taskstate = "Create";
                                    agvtask.agv_tasktype = "TaskType_Outbound";
                                    agvtask.agv_userid = "WCS";
                                    agvtask.agv_worktype = 2;
                                    agvtaskRepository.Add(agvtask, true);
                                    result.Code = 0;
                                    // 请求完成正常处理,保存选择
                                    choose = true;
                                    type = "";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                else
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "隔膜缓存线没有请求 ";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                return result;
                            }
                        }
                        if (request.Devid.Contains("F"))
                        {
                            if (choose || type == "隔膜空托盘")
                            {
                                string result4 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleTask_tuopai2_1), plcClient.PLCDescroption).ToString();
                                WriteLog.Info("空盘回流线的请求").Write("负极：" + result4 + "物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + DateTime.Now, "空盘回流线的请求");
                                if (result4 == "False")
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "负极空盘回流线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                                    return result;
                                }
                                string endState = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_5), plcClient.PLCDescroption).ToString();
                                string result5 = plcClient.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MiddleMove_7), plcClient.PLCDescroption).ToString();
                                // F side: MiddleMove_5 and MiddleMove_7, with destination
                                // GMSL-LJHCX002.
                                if (bool.Parse(endState) && int.Parse(result5) == 1)
                                {
                                    //隔膜缓存线
                                    agvtask = new dt_agvtask
                                    {
                                        agv_fromaddress = "FJXL-KPHLX001",
                                        agv_toaddress = "GMSL-LJHCX002",
                                    };
                                    agvtask.agv_materielid = request.MaterialType;
                                    agvtask.agv_qty = 1;
                                    agvtask.agv_tasknum = "KH-" + numberService.GetTaskNumber(tasknumberRep, 1);
                                    agvtask.agv_grade = 1;
                                    agvtask.agv_materbarcode = "";
                                    agvtask.agv_barcode = "";
                                    agvtask.agv_code = "负极2号AGV";
                                    agvtask.agv_createtime = DateTime.Now;
                                    agvtask.agv_taskstate = "Create";
                                    agvtask.agv_tasktype = "TaskType_Outbound";
                                    agvtask.agv_userid = "WCS";
                                    agvtask.agv_worktype = 2;
                                    agvtaskRepository.Add(agvtask, true);
                                    // 请求完成正常处理,保存选择
                                    choose = true;
                                    type = "";
                                    result.Code = 0;
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                else
                                {
                                    // 请求为空直接退出不请求物流线，保存选择
                                    choose = false;
                                    type = request.MaterialType;
                                    result.Code = 1;
                                    result.Message = "隔膜缓存线没有请求";
                                    MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                                    WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                                }
                                return result;
                            }
                        }
                    }
                    else if (choose)
                    {
                        //和MES要电池电芯条码进行搬运
                        agvtask = new dt_agvtask
                        {
                            agv_materbarcode = request.MaterialType,
                            agv_barcode = "",
                            agv_code = "负极2号AGV",
                            agv_createtime = DateTime.Now,
                            agv_fromaddress = request.Devid,
                            agv_grade = 1,
                            agv_materielid = "",
                            agv_qty = 1,
                            agv_tasknum = "KH-" + numberService.GetTaskNumber(tasknumberRep, 1),
                            agv_taskstate = "Create",
                            agv_tasktype = "TaskType_Outbound",
                            agv_toaddress = request.BarCode,
                            agv_userid = "WCS",
                            agv_worktype = 1,
                        };
                        agvtaskRepository.Add(agvtask, true);
                        choose = true;
                        result.Code = 0;
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "choose:" + choose + "type" + type);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                    }
                    else
                    {
                        // While an empty-pallet request is pending, all other materials are
                        // refused with Code 1 and "choose:False". Only a success of the pending
                        // type resets the flag.
                        choose = false;
                        // 没有请求不执行操作直接退出
                        result.Code = 1;
                        result.Message = "choose:" + choose;
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message + "type" + type);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + agvtask.agv_tasknum + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t" + request.CacheDevid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + type + "\t" + DateTime.Now, "出库物料绑定");
                    }
                }
                else
                {
                    // The first three characters are removed. For example, "GH-KH-0012" becomes
                    // "KH-0012", so the lookup below uses the stored task number.
                    if (request.TaskID.Contains("GH-"))
                    {
                        request.TaskID = request.TaskID.Remove(0, 3);
                    }
                    dt_agvtask agvtask = agvtaskRepository.FindFirst(v => v.agv_tasknum == request.TaskID);
                    if (agvtask == null)
                    {
                        // An unknown task at a dispatch table ("FBT") is still confirmed to MES as
                        // moved away. A refusal there gives Code 1. Otherwise an unknown task is
                        // answered with Code 0.
                        if (request.Devid.Contains("FBT"))
                        {
                            MESback mESback = new MESback();
                            if (MESAPIInvoke.OutStockMaterMove(request.Devid, request.MaterialType, 4, request.sum).Code > 0)
                            {
                                result.Code = 1;
                                result.Message = "分拨台出库确认搬走接口MES不通过";
                                return result;
                            }
                        }
                        result.Code = 0;
                        result.Message = "未查询到当前任务号的信息";
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                        return result;
                    }
                    // Both addresses "nou" marks a placeholder task. The rack given in Devid
                    // becomes the source, and the destination is chosen by the rack code: "Z"
                    // gives ZJSL-WLX001, anything else FJSL-WLX001.
                    if (agvtask.agv_toaddress == "nou" && agvtask.agv_fromaddress == "nou")
                    {
                        base_ware_location ware_Location_Entity = locationRepository.FindFirst(v => v.upper_code == request.Devid || v.down_code == request.Devid);
                        if (ware_Location_Entity == null)
                        {
                            result.Message = "未查询到当前任务的货位信息";
                            result.Code = 1;
                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                            return result;
                        }
                        // The source rack is marked in stock because the bound material now sits
                        // there waiting for pickup.
                        ware_Location_Entity.location_state = LocationStateEnum.InStock.ToString();
                        locationRepository.Update(ware_Location_Entity, true);
                        if (request.Devid.Contains("Z"))
                        {
                            agvtask.agv_toaddress = "ZJSL-WLX001";
                        }
                        else
                        {
                            agvtask.agv_toaddress = "FJSL-WLX001";
                        }
                        bill_group_stock bill_Group_Stock_Entity = stockRepository.FindFirst(v => v.BarCode == request.BarCode);
                        if (bill_Group_Stock_Entity == null)
                        {
                            // In a new stock record, each process status is the reported status
                            // when the rack code contains its tag, and empty otherwise.
                            bill_group_stock a = new bill_group_stock()
                            {
                                Remark1 = agvtask.agv_remark,
                                first_tb = 1,//首次条标记
                                TB_Status=request.Devid.Contains("TB") ? request.MaterialStatus : "",
                                BarCode = request.BarCode,
                                GY_Status=request.Devid.Contains("GY") ? request.MaterialStatus : "",
                                created_time = DateTime.Now,
                                created_user = "admin",
                                stock_id = Guid.NewGuid(),
                                FQ_Status= (request.Devid.Contains("FQ") || request.Devid.Contains("ZZLJ")) ? request.MaterialStatus : "",
                                location_id = ware_Location_Entity.id,
                                MaterialType = request.MaterialType,
                                MaterialStatus = request.MaterialStatus == null || request.MaterialStatus == "" ? "" : request.MaterialStatus,
                                QX_Status = request.Devid.Contains("QX") ? request.MaterialStatus : "",
                                updated_time = DateTime.Now,
                                updated_user = "admin"
                            };
                            stockRepository.Add(a, true);
                        }
                        else
                        {
                            bill_Group_Stock_Entity.MaterialStatus = request.MaterialStatus;
                            bill_Group_Stock_Entity.MaterialType = request.MaterialType;
                            bill_Group_Stock_Entity.location_id = ware_Location_Entity.id;
                            bill_Group_Stock_Entity.Remark1 = agvtask.agv_remark;
                            stockRepository.Update(bill_Group_Stock_Entity, true);
                        }
                        // The task is turned into a real pickup: source rack, state Create, and
                        // the bound barcode and type.
                        agvtask.agv_fromaddress = request.Devid;
                        agvtask.agv_taskstate = "Create";
                        agvtask.agv_materbarcode = request.BarCode;
                        agvtask.agv_materielid = request.MaterialType;
                        agvtaskRepository.Update(agvtask, true);
                        result.Code = 0;
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                    }
                    else if (agvtask.agv_toaddress.Contains("JR"))
                    {
                        string barcodes = "";
                        // The list barcodes are joined with a trailing comma, so ["a","b"] becomes
                        // "a,b,".
                        for (int i = 0; i < request.BarCodes.Count(); i++)
                        {

                            barcodes += request.BarCodes[i] + ",";
                            WriteLog.Info("MES卷绕绑定条码").Write("卷绕绑定条码：" + request.Devid + "\t" + request.BarCodes[i] + DateTime.Now, "MES卷绕绑定条码");
                        }
                        WebResponseContent content = new WebResponseContent();
                        content = jrRepository.DbContextBeginTransaction(() =>
                        {
                            // The JROutBind row for this rack is updated, never created here. The
                            // task itself is not changed in this branch.
                            JROutBind entity = jrRepository.FindFirst(f => f.Devid == request.Devid);

                            entity.barcode = request.BarCode;
                            entity.Devid = request.Devid;
                            entity.materialtype = request.MaterialType;
                            entity.sum = request.sum;
                            entity.taskid = request.TaskID;
                            entity.barcodes = barcodes;
                            jrRepository.Update(entity, true);
                            result.Code = 0;

                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t数量:" + request.sum + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                            return WebResponseContent.Instance.OK();
                        });
                        // A failed transaction becomes an exception so the handler reports Code 1.
                        if (!content.Status)
                        {
                            throw new Exception(content.Message);
                        }
                    }
                    else if (agvtask.agv_toaddress.Contains("SB"))
                    {
                        // The stock record is found by barcode, not by location, then moved to the
                        // rack. All process statuses are cleared for the next stage.
                        base_ware_location ware_Location_Entity = locationRepository.FindFirst(f => f.down_code == request.Devid || f.upper_code == request.Devid);
                        bill_group_stock bill_Group_Stock_Entity = stockRepository.FindFirst(f => f.BarCode == request.BarCode);
                        if (bill_Group_Stock_Entity == null)
                        {
                            bill_group_stock a = new bill_group_stock()
                            {
                                BarCode = request.BarCode,
                                created_time = DateTime.Now,
                                MaterialStatus = request.MaterialStatus,
                                MaterialType = request.MaterialType,
                                location_id = ware_Location_Entity.id,
                                Remark1 = agvtask.agv_remark,
                                stock_id = Guid.NewGuid(),
                                updated_time = DateTime.Now,
                                updated_user = "admin",
                                created_user = "admin",
                                GY_Status = "",
                                FQ_Status = "",
                                QX_Status = "",
                                TB_Status = "",
                                first_tb = 1,

                            };
                            stockRepository.Add(a, true);
                        }
                        else
                        {
                            bill_Group_Stock_Entity.GY_Status = "";
                            bill_Group_Stock_Entity.FQ_Status = "";
                            bill_Group_Stock_Entity.QX_Status = "";
                            bill_Group_Stock_Entity.TB_Status = "";
                            bill_Group_Stock_Entity.MaterialStatus = request.MaterialStatus;
                            bill_Group_Stock_Entity.MaterialType = request.MaterialType;
                            bill_Group_Stock_Entity.location_id = ware_Location_Entity.id;
                            stockRepository.Update(bill_Group_Stock_Entity, true);
                        }
                        agvtask.agv_fromaddress = request.Devid;
                        agvtask.agv_taskstate = "Create";
                        agvtask.agv_materbarcode = request.BarCode;
                        agvtask.agv_materielid = request.MaterialType;
                        agvtaskRepository.Update(agvtask, true);
                        result.Code = 0;
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                    }
                    else if (agvtask.agv_toaddress.Contains("HCJ") || agvtask.agv_toaddress.Contains("ZZLJ"))
                    {
                        //烤盘机//注液机//转载线
                        base_ware_location ware_Location_Entity2 = locationRepository.FindFirst(f => f.down_code == agvtask.agv_toaddress || f.upper_code == agvtask.agv_toaddress);
                        // Only the destination location must exist. The stock is placed at the
                        // source rack given in Devid.
                        base_ware_location ware_Location_Entity = locationRepository.FindFirst(f => f.down_code == request.Devid || f.upper_code == request.Devid);
                        if (ware_Location_Entity2 == null)
                        {
                            result.Message = "未查询到当前任务的货位信息";
                            result.Code = 1;
                            MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                            WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                            return result;
                        }
                        // Any type containing "空托盘", the separator pallets included, skips the
                        // stock update. Only the task is rebound.
                        if (!request.MaterialType.Contains("空托盘"))
                        {
                            //根据新的物料条码更新物料状态
                            bill_group_stock bill_Group_Stock_Entity = stockRepository.FindFirst(f => f.BarCode == request.BarCode);
                            if (bill_Group_Stock_Entity == null)
                            {
                                bill_group_stock a = new bill_group_stock()
                                {
                                    BarCode = request.BarCode,
                                    created_time = DateTime.Now,
                                    location_id = ware_Location_Entity.id,
                                    MaterialStatus = request.MaterialStatus,
                                    MaterialType = request.MaterialType,
                                    Remark1 = agvtask.agv_remark,
                                    stock_id = Guid.NewGuid(),
                                    updated_time = DateTime.Now,
                                    updated_user = "admin",
                                    created_user = "admin",
                                    GY_Status = "",
                                    FQ_Status = "",
                                    QX_Status = "",
                                    TB_Status = "",
                                    first_tb = 1,
                                };
                                stockRepository.Add(a, true);
                            }
                            else
                            {
                                bill_Group_Stock_Entity.GY_Status = "";
                                bill_Group_Stock_Entity.FQ_Status = "";
                                bill_Group_Stock_Entity.QX_Status = "";
                                bill_Group_Stock_Entity.TB_Status = "";
                                bill_Group_Stock_Entity.MaterialStatus = request.MaterialStatus;
                                bill_Group_Stock_Entity.MaterialType = request.MaterialType;
                                bill_Group_Stock_Entity.location_id = ware_Location_Entity.id;
                                stockRepository.Update(bill_Group_Stock_Entity, true);
                            }
                        }
                        agvtask.agv_fromaddress = request.Devid;
                        agvtask.agv_taskstate = "Create";
                        agvtask.agv_materbarcode = request.BarCode;
                        agvtask.agv_materielid = request.MaterialType;
                        agvtaskRepository.Update(agvtask, true);
                        result.Code = 0;
                        MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                        WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
                    }


                }
            }
            catch (Exception ex)
            {
                result.Code = 1;
                result.Message = ex.Message;
                MESAPIInvoke.GetInterfaceInfo("OutStockMaterBind", request.TaskID, request.Devid, result.Code, result.Message);
                WriteLog.Info("出库物料绑定MES调我们的接口").Write("异常，任务号：" + request.TaskID + "\t物料类型：" + request.MaterialType + "\t物料状态" + request.MaterialStatus + "\t物料条码" + request.BarCode + "\t缓存架编号:" + request.Devid + "\t反馈结果:" + result.Code + "\t反馈信息:" + result.Message + "\t" + DateTime.Now, "出库物料绑定");
            }
            return result;
        }

   
        public static ResultMaterstateUp UpdateAGVTaskState(MEStockMaterBindRequest request)
        {
            ResultMaterstateUp result = new ResultMaterstateUp();

            try
            {
                VOLContext db = new VOLContext();
                IRepositories.Idt_task_numberRepository task_NumberRepository = new dt_task_numberRepository(db);//注入
                dt_task_numberService numberService = new dt_task_numberService(task_NumberRepository);
                IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(db);
                IRepositories.Ibase_routing_tableRepository routingTableRepository = new base_routing_tableRepository(db);
                IRepositories.Ibill_pda_groupdiskRepository diskRepository = new bill_pda_groupdiskRepository(db);
                IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(db);
                IRepositories.Ibill_group_stockRepository group_StockRepository = new bill_group_stockRepository(db);
                IRepositories.Idt_agvtask_htyRepository agvtask_HtyRepository = new dt_agvtask_htyRepository(db);

                // The task number is matched exactly here. A "GH-" prefix is not stripped in this
                // method.
                dt_agvtask agvTask = agvtaskRepository.FindFirst(v => v.agv_tasknum == request.TaskID);

                WriteLog.Info("手动完成任务").Write("UpdateAGVTaskState，任务号：" + agvTask?.agv_tasknum + DateTime.Now, "手动完成任务");

                if (agvTask == null)
                {
                    throw new Exception(string.Format("未查询到手动完成任务：" + request.TaskID));
                }


                // The client may be null. It is only used by the PLC writes in the HCJ, CBJ, ZZLJ
                // and JJK branches.
                PLCClient client = Clients.Find(v => v.PLCName == agvTask.agv_code);

                // The source location, if it is one, is emptied first, whatever the branch below.
                base_ware_location location = locationRepository.FindFirst(f => f.upper_code == agvTask.agv_fromaddress || f.down_code == agvTask.agv_fromaddress);
                if (location != null)
                {
                    location.location_state = LocationStateEnum.NoStock.ToString();
                    locationRepository.Update(location, true);
                }
                // From here on, location refers to the destination and may be null when the
                // destination is not a location.
                location = locationRepository.FindFirst(f => f.upper_code == agvTask.agv_toaddress || f.down_code == agvTask.agv_toaddress);
                bill_group_stock stock = new bill_group_stock();

                // A move from a "0201" source into a ZZLJ destination only marks the destination
                // in stock.
                if (agvTask.agv_fromaddress.Contains("0201") && agvTask.agv_toaddress.Contains("ZZLJ"))
                {
                    location.location_state = LocationStateEnum.InStock.ToString();
                    locationRepository.Update(location, true);
                }
                else if (agvTask.agv_fromaddress.Contains("WLX") && agvTask.agv_toaddress.Contains("0101"))
                {
                    location.location_state = LocationStateEnum.InStock.ToString();
                    locationRepository.Update(location, true);
                    // A return from a logistics line into a "0101" rack is reported to MES as an
                    // empty-pallet binding, with the task number passed in the barcode position.
                    MESback mESback = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, "空托盘", agvTask.agv_tasknum, "OK", 3);
                    // A MES refusal returns before the history and delete steps, so the task stays
                    // active while the location changes above are already saved.
                    if (mESback.Code > 0)
                    {
                        result.Code = 1;
                        result.Message = mESback.Message;
                        WriteLog.Info("手动完成任务").Write("手动完成任务失败，任务号：" + agvTask.agv_tasknum + result.Message + DateTime.Now, "手动完成任务");
                        return result;
                    }
                }



                else if (agvTask.agv_toaddress.Contains("JR"))
                {
                    // For JR destinations, MES is told about the removal only when the task is
                    // Complete and its remark is "true", using the task's quantity. A refusal
                    // throws and keeps the task.
                    if (agvTask.agv_taskstate == AGVTaskStateEnum.Complete.ToString())
                    {
                        dt_agvtask entry = agvtaskRepository.FindFirst(f => f.agv_remark == "true" && f.agv_tasknum == agvTask.agv_tasknum);
                        if (entry != null)
                        {
                            //MES 对接
                            MESback mESback = new MESback();
                            mESback = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 4, Convert.ToInt32(entry.agv_qty));
                            if (mESback.Code > 0)
                            {
                                throw new Exception(mESback.Message);
                            }
                        }
                    }
                }
                else if (agvTask.agv_toaddress.Contains("HXWLX"))
                {
                    if (agvTask.agv_fromaddress.Contains("KPHLX"))
                    {
                        // From the return line, agv_materbarcode already holds JSON for the baking
                        // list, and it is passed to MES unchanged.
                        List<BakingClass> list = WebApiHelper.ParseFromJson<List<BakingClass>>(agvTask.agv_materbarcode);
                        MESback mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, list);
                        if (mESback.Code > 0)
                        {
                            //烘烤物料条码是字符串不为字符串报错
                            throw new Exception(mESback.Message);
                        }
                    }
                    else
                    {
                        WebResponseContent content = new WebResponseContent();
                        content = group_StockRepository.DbContextBeginTransaction(() =>
                        {

                            // Otherwise the field holds ';'-separated barcodes. For example, "A;B"
                            // gives two baking entries, each typed from the newest stock record of
                            // that barcode, and that record is deleted.
                            string[] materbarcode = agvTask.agv_materbarcode.Split(";");
                            List<BakingClass> list = new List<BakingClass>();
                            for (int i = 0; i < materbarcode.Count(); i++)
                            {
                                BakingClass baking = new BakingClass();
                                stock = group_StockRepository.Find(f => f.BarCode == materbarcode[i]).OrderByDescending(v => v.created_time).FirstOrDefault();
                                baking.BarCode = materbarcode[i];
                                baking.MaterialType = stock.MaterialType;
                                list.Add(baking);
                                group_StockRepository.Delete(stock, true);
                                WriteLog.Info("烘烤").Write("materials" + list[i].BarCode + "\t" + list[i].MaterialType + "\t" + baking.BarCode + "\t" + baking.MaterialType + DateTime.Now, "烘烤物料条码");
                            }
                            MESback mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, list);
                            if (mESback.Code > 0)
                            {
                                return content = WebResponseContent.Instance.Error(mESback.Message);
                            }
                            // The destination is emptied only after MES accepts the list. A
                            // refusal returns an error from the transaction.
                            location.location_state = LocationStateEnum.NoStock.ToString();
                            locationRepository.Update(location, true);
                            return WebResponseContent.Instance.OK();
                        });
                        // A failed baking transaction returns Code 1 before the task is archived,
                        // so the task stays active.
                        if (!content.Status)
                        {
                            result.Code = 1;
                            result.Message = "手动完成任务失败";
                            return result;
                        }
                    }
                }

                else
                {

                    //bill_group_stock的物料条码
                    stock = group_StockRepository.FindFirst(f => f.BarCode == agvTask.agv_materbarcode);
                    // Stock follows the task into the destination when the move involves no SB,
                    // JJK or WLX end. A task whose source contains "WLX" matches no inner branch
                    // and only gets archived.
                    if (!agvTask.agv_toaddress.Contains("SB") && !agvTask.agv_fromaddress.Contains("WLX") && !agvTask.agv_toaddress.Contains("JJK") && !agvTask.agv_toaddress.Contains("WLX"))
                    {

                        if (stock == null)
                        {
                            //正常数据不会为空，为空就已经出了问题
                            stock = new bill_group_stock()
                            {
                                BarCode = agvTask.agv_materbarcode,
                                MaterialType = agvTask.agv_materielid,
                                MaterialStatus = agvTask.agv_materbarcode.Split('*')[6],
                                first_tb = 0,
                                location_id = location.id,
                                TB_Status = "",
                                FQ_Status = "",
                                GY_Status = "",
                                QX_Status = "",
                                created_time = DateTime.Now,
                                created_user = "WCS",
                                updated_time = DateTime.Now,
                                updated_user = "WCS"
                            };
                            group_StockRepository.Add(stock, true);
                        }
                        else
                        {
                            stock.location_id = location.id;
                            group_StockRepository.Update(stock, true);
                        }

                        location.location_state = LocationStateEnum.InStock.ToString();

                        locationRepository.Update(location, true);
                        // Into HCJ, CBJ or ZZLJ, "OK" writes MesRes_1 and any status other than
                        // "nou" writes MesRes_0. "nou" writes nothing. The value written is 0,
                        // where Updatestockstate writes 1.
                        if (agvTask.agv_toaddress.Contains("HCJ") || agvTask.agv_toaddress.Contains("CBJ") || agvTask.agv_toaddress.Contains("ZZLJ"))
                        {
                            //根据检测是否为ok给转载线写值：1转载线扫码让正机运行；2转载线OK
                            if (stock.MaterialStatus == "OK")
                            {
                                client.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_1), agvTask.agv_toaddress, 0);
                            }
                            else if (stock.MaterialStatus != "nou")
                            {
                                client.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_0), agvTask.agv_toaddress, 0);

                            }

                        }
                        if (agvTask.agv_toaddress.Contains("0101"))
                        {
                            // A "0101" destination is reported to MES as bound, with binding type
                            // 3 and the seventh barcode field as status. A refusal throws and
                            // keeps the task.
                            MESback mESback = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, agvTask.agv_materielid, agvTask.agv_materbarcode, agvTask.agv_materbarcode.Split('*')[6], 3);
                            if (mESback.Code > 0)
                            {
                                throw new Exception(mESback.Message);
                            }
                        }

                    }
                    else if (agvTask.agv_toaddress.Contains("SB"))
                    {
                        // Delivering to a winding machine ("SB") consumes the material: the
                        // destination is emptied and the stock record deleted.
                        location.location_state = LocationStateEnum.NoStock.ToString();
                        locationRepository.Update(location, true);
                        group_StockRepository.Delete(stock, true);
                    }
                    else if (agvTask.agv_toaddress.Contains("WLX"))
                    {
                        // Barcodes delivered to a logistics line are appended, each followed by
                        // ';', to task-number row 1 when the AGV code contains "正" and to row 2
                        // otherwise. DeleteZHXBarCode and DeleteFHXBarCode take entries from those
                        // rows.
                        if (agvTask.agv_code.Contains("正"))
                        {
                            dt_task_number task_number1 = task_NumberRepository.FindFirst(v => v.taskno == 1);
                            task_number1.numtype = task_number1.numtype + agvTask.agv_materbarcode + ";";
                            task_NumberRepository.Update(task_number1, true);
                        }
                        else
                        {
                            dt_task_number task_number1 = task_NumberRepository.FindFirst(v => v.taskno == 2);
                            task_number1.numtype = task_number1.numtype + agvTask.agv_materbarcode + ";";
                            task_NumberRepository.Update(task_number1, true);
                        }
                    }
                    else if (agvTask.agv_toaddress.Contains("JJK"))
                    {
                        //根据检测是否为ok给转载线写值：1转载线扫码让正机运行；2转载线OK
                        if (stock.MaterialStatus == "OK")
                        {
                            client.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_1), agvTask.agv_toaddress, 0);
                        }
                        else
                        {
                            client.WriteValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.MesRes_0), agvTask.agv_toaddress, 0);

                        }
                        // The MES binding type is 1 for "Z" destinations and 2 for "F" ones. "Z"
                        // is tested first.
                        if (agvTask.agv_toaddress.Contains("Z"))
                        {
                            MESback mESback = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, agvTask.agv_materielid, agvTask.agv_materbarcode, agvTask.agv_materbarcode.Split('*')[6], 1);
                            if (mESback.Code > 0)
                            {
                                throw new Exception(mESback.Message);
                            }
                        }
                        else if (agvTask.agv_toaddress.Contains("F"))
                        {
                            MESback mESback = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, agvTask.agv_materielid, agvTask.agv_materbarcode, agvTask.agv_materbarcode.Split('*')[6], 2);
                            if (mESback.Code > 0)
                            {
                                throw new Exception(mESback.Message);
                            }
                        }
                    }
                }
                // Archiving as Completed and deleting happen only when no branch above returned
                // early or threw.
                agvtask_HtyRepository.AddTaskHistory(agvTask, OperateType.Completed.ToString());
                agvtaskRepository.Delete(agvTask, true);
                result.Code = 0;
            }
            catch (Exception ex)
            {
                result.Code = 1;
                result.Message = ex.Message;
            }
            return result;
        }
        public static ResultMaterstateUp DeleteAGVTaskState(MEStockMaterBindRequest request)
        {
            ResultMaterstateUp result = new ResultMaterstateUp();
            try
            {
                VOLContext db = new VOLContext();
                WebResponseContent content = new WebResponseContent();
                IRepositories.Idt_task_numberRepository task_NumberRepository = new dt_task_numberRepository(db);//注入
                dt_task_numberService numberService = new dt_task_numberService(task_NumberRepository);
                IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(db);
                IRepositories.Ibase_routing_tableRepository routingTableRepository = new base_routing_tableRepository(db);
                IRepositories.Ibill_pda_groupdiskRepository diskRepository = new bill_pda_groupdiskRepository(db);
                IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(db);
                IRepositories.Ibill_group_stockRepository group_StockRepository = new bill_group_stockRepository(db);
                IRepositories.Idt_agvtask_htyRepository agvtask_HtyRepository = new dt_agvtask_htyRepository(db);

                // The task is matched exactly, and its AGV code picks the client that receives the
                // cancel handshake.
                dt_agvtask agvTask = agvtaskRepository.FindFirst(v => v.agv_tasknum == request.TaskID);
                PLCClient client = Clients.Find(v => v.PLCName == agvTask.agv_code);
                if (client == null)
                {
                    WriteLog.Info("DeleteAGVTaskState").Write("取消任务失败," + agvTask.agv_code + "plc未连接" + "\t" + DateTime.Now.ToString(), "DeleteAGVTaskState");
                    result.Code = 1;
                    result.Message = "取消任务失败";
                    return result;
                }

                // Writes the task number, waits two seconds and reads it back. A mismatch fails
                // the cancel before any handshake value is written.
                client.WriteValue(Enum.GetName(typeof(TaskDBName), TaskDBName.task_Id), agvTask.agv_tasknum);
                Thread.Sleep(2000);
                var value1 = client.ReadValue(Enum.GetName(typeof(TaskDBName), TaskDBName.task_Id));

                if (value1.ToString() == agvTask.agv_tasknum)
                {
                    // Requests the cancel by writing 2 to taskInteractiveW and checks it up to
                    // five times, two seconds apart, rewriting on each miss. The loop ends after
                    // five misses without failing.
                    client.WriteValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW), 2);
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(2000);
                        if (Convert.ToInt32(client.ReadValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW))) == 2)
                        {
                            break;
                        }
                        else
                        {
                            client.WriteValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW), 2);
                            continue;
                        }
                    }

                    Thread.Sleep(2000);
                    // The PLC must answer 1 on taskInteractiveR within two seconds of the loop, or
                    // the cancel fails with records untouched.
                    int value21 = Convert.ToInt32(client.ReadValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveR)));
                    if (value21 == 1)
                    {
                        // The handshake is then reset by writing 0 with the same five-try loop.
                        // taskInteractiveR must read 0 afterwards. The whole exchange blocks for
                        // 10 seconds at best (five waits) and up to 26 seconds.
                        client.WriteValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW), 0);
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(2000);
                            if (Convert.ToInt32(client.ReadValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW))) == 0)
                            {
                                break;
                            }
                            else
                            {
                                client.WriteValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveW), 0);
                                continue;
                            }
                        }
                        Thread.Sleep(2000);
                        int value31 = Convert.ToInt32(client.ReadValue(Enum.GetName(typeof(TaskDBName), TaskDBName.taskInteractiveR)));
                        if (value31 == 0)
                        {
                            // Only after the full handshake are the records changed, inside one
                            // transaction: archive as Delete, empty both end locations, drop the
                            // stock by barcode, delete the task.
                            content = agvtaskRepository.DbContextBeginTransaction(() =>
                            {
                                WriteLog.Info("DeleteAGVTaskState").Write("DeleteAGVTaskState" + agvTask.agv_tasknum + DateTime.Now.ToString(), "DeleteAGVTaskState");
                                agvtask_HtyRepository.AddTaskHistory(agvTask, OperateType.Delete.ToString());
                                base_ware_location location = locationRepository.FindFirst(f => f.upper_code == agvTask.agv_fromaddress || f.down_code == agvTask.agv_fromaddress);
                                if (location != null)
                                {
                                    location.location_state = LocationStateEnum.NoStock.ToString();
                                    locationRepository.Update(location, true);
                                }
                                bill_group_stock bill_Group_Stock_Entity = group_StockRepository.FindFirst(v => v.BarCode == agvTask.agv_materbarcode);
                                if (bill_Group_Stock_Entity != null)
                                {
                                    group_StockRepository.Delete(bill_Group_Stock_Entity, true);
                                }
                                base_ware_location ware_Location_Entity = locationRepository.FindFirst(f => f.upper_code == agvTask.agv_toaddress || f.down_code == agvTask.agv_toaddress);
                                if (ware_Location_Entity != null)
                                {
                                    ware_Location_Entity.location_state = LocationStateEnum.NoStock.ToString();
                                    locationRepository.Update(ware_Location_Entity, true);
                                }
                                agvtaskRepository.Delete(agvTask, true);
                                result.Code = 0;
                                return WebResponseContent.Instance.OK();
                            });
                            if (!content.Status)
                            {
                                result.Code = 1;
                                result.Message = content.Message;
                            }
                        }
                        else
                        {
                            WriteLog.Info("DeleteAGVTaskState").Write("取消任务失败，AGV的taskInteractiveR的值不为0，是" + value31 + "\t" + DateTime.Now.ToString(), "DeleteAGVTaskState");
                            result.Code = 1;
                            result.Message = "取消任务失败";
                            return result;
                        }
                    }
                    else
                    {
                        WriteLog.Info("DeleteAGVTaskState").Write("取消任务失败，AGV的taskInteractiveR的值不为1，是" + value21 + "\t" + DateTime.Now.ToString(), "DeleteAGVTaskState");
                        result.Code = 1;
                        result.Message = "取消任务失败";
                        return result;
                    }
                }
                else
                {
                    WriteLog.Info("DeleteAGVTaskState").Write("取消任务失败，AGV的taskId的值与写入的taskId不一致，写入的taskId是" + agvTask.agv_tasknum + "\t" + DateTime.Now.ToString(), "DeleteAGVTaskState");
                    result.Code = 1;
                    result.Message = "取消任务失败";
                    return result;
                }
            }
            catch (Exception)
            {
                // Unlike the other handlers, exceptions are rethrown to the caller instead of
                // becoming Code 1.
                throw;
            }
            return result;
        }
        public static ResulAbnormalState GetAbnormalState(AbnormalId abnormalId)
        {
            ResulAbnormalState result = new ResulAbnormalState();
            try
            {
                VOLContext db = new VOLContext();
                IRepositories.Idt_task_numberRepository task_NumberRepository = new dt_task_numberRepository(db);//注入
                dt_task_numberService numberService = new dt_task_numberService(task_NumberRepository);
                IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(db);
                IRepositories.Ibase_routing_tableRepository routingTableRepository = new base_routing_tableRepository(db);
                IRepositories.Ibill_pda_groupdiskRepository diskRepository = new bill_pda_groupdiskRepository(db);
                IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(db);
                IRepositories.Ibill_group_stockRepository group_StockRepository = new bill_group_stockRepository(db);
                IRepositories.Idt_agvtask_htyRepository agvtask_HtyRepository = new dt_agvtask_htyRepository(db);
                dt_agvtask agvTask = new dt_agvtask();
                // The first three characters are removed when the id contains "GH-", matching
                // DeleteTask and OutStockMaterBind.
                if (abnormalId.taskId.Contains("GH-"))
                {
                    string taskId = abnormalId.taskId.Remove(0, 3);
                    agvTask = agvtaskRepository.FindFirst(v => v.agv_tasknum == taskId);
                }
                else
                {
                    agvTask = agvtaskRepository.FindFirst(v => v.agv_tasknum == abnormalId.taskId);
                }
                // The replacement copies addresses, codes, barcodes and remark, but gets a new KH-
                // number and starts at WaitStockOut.
                dt_agvtask agvTask1 = new dt_agvtask
                {
                    agv_materbarcode = agvTask.agv_materbarcode,
                    agv_barcode = agvTask.agv_barcode,
                    agv_code = agvTask.agv_code,
                    agv_createtime = DateTime.Now,
                    agv_realesstime = DateTime.Now,
                    agv_fromaddress = agvTask.agv_fromaddress,
                    agv_grade = 1,
                    agv_materielid = agvTask.agv_materielid,
                    agv_qty = 1,
                    agv_tasknum = "KH-" + numberService.GetTaskNumber(task_NumberRepository, 1),
                    agv_taskstate = "WaitStockOut",
                    agv_tasktype = "TaskType_Outbound",
                    agv_toaddress = agvTask.agv_toaddress,
                    agv_userid = "WCS",
                    agv_remark = agvTask.agv_remark,
                };
                // Worktype 2 is used only for exactly "空托盘". Every other type, separator pallets
                // included, gets 1.
                if(agvTask1.agv_materielid == "空托盘")
                {
                    agvTask1.agv_worktype =2;
                }
                else
                {
                    agvTask1.agv_worktype =1;
                }
                // Replacements for the two "1号AGV" codes re-request material from their four fixed
                // stations with type 3 and the remark. JR destinations on "2号AGV" codes use the
                // two dispatch tables with type 4. Any other code skips MES.
                if (agvTask1.agv_code == "正极1号AGV")
                {
                    List<string> textFileList = new List<string>()
                    {
                        "ZXD0201","ZXC0201","ZXB0201","ZXA0201"
                    };
                    MESback mESback = MESAPIInvoke.OutNeedStosk(agvTask1.agv_tasknum, textFileList, 3, agvTask1.agv_materielid, "", agvTask1.agv_remark);
                    // A refused request throws before the replacement is saved, so the original
                    // task stays in place.
                    if (mESback == null || mESback.Code > 0)
                    {
                        result.Code = 1;
                        throw new Exception("失败,任务号:" + agvTask1.agv_tasknum);
                    }
                }
                else if (agvTask1.agv_code == "负极1号AGV")
                {
                    List<string> textFileList = new List<string>()
                    {
                        "FXD0201","FXC0201","FXB0201","FXA0201"
                    };
                    MESback mESback = MESAPIInvoke.OutNeedStosk(agvTask1.agv_tasknum, textFileList, 3, agvTask1.agv_materielid, "", agvTask1.agv_remark);
                    if (mESback == null || mESback.Code > 0)
                    {
                        result.Code = 1;
                        throw new Exception("失败,任务号:" + agvTask1.agv_tasknum);
                    }
                }
                else if (agvTask1.agv_toaddress.Contains("JR") && agvTask1.agv_code == "负极2号AGV")
                {
                    List<string> textFileList = new List<string>()
                    {
                        "FJXL-FBT001", "FJXL-FBT002",
                    };
                    MESback mESback = MESAPIInvoke.OutNeedStosk(agvTask1.agv_tasknum, textFileList, 4, agvTask1.agv_materielid, "", agvTask1.agv_toaddress);//一次料出库 
                    if (mESback == null || mESback.Code > 0)
                    {
                        result.Code = 1;
                        throw new Exception("失败,任务号:" + agvTask1.agv_tasknum);
                    }
                }
                else if (agvTask1.agv_toaddress.Contains("JR") && agvTask1.agv_code == "正极2号AGV")
                {
                    List<string> textFileList = new List<string>()
                    {
                        "ZJXL-FBT001", "ZJXL-FBT002",
                    };
                    MESback mESback = MESAPIInvoke.OutNeedStosk(agvTask1.agv_tasknum, textFileList, 4, agvTask1.agv_materielid, "", agvTask1.agv_toaddress);//一次料出库 
                    if (mESback == null || mESback.Code > 0)
                    {
                        result.Code = 1;
                        throw new Exception("失败,任务号:" + agvTask1.agv_tasknum);
                    }
                }
                // The replacement is stored first, then the original is archived as Replace and
                // deleted.
                agvtaskRepository.Add(agvTask1, true);
                WriteLog.Info("GetAbnormalState").Write("GetAbnormalState" + agvTask1.agv_tasknum + DateTime.Now.ToString(), "GetAbnormalState");
                agvtask_HtyRepository.AddTaskHistory(agvTask, OperateType.Replace.ToString());
                agvtaskRepository.Delete(agvTask, true);
                result.Code = 0;
                MESAPIInvoke.GetInterfaceInfo("GetAbnormalState", abnormalId.taskId, "", result.Code, result.Message);
            }
            catch (Exception ex)
            {
                result.Code = 1;
                result.Message = ex.Message;
                MESAPIInvoke.GetInterfaceInfo("GetAbnormalState", abnormalId.taskId, "", result.Code, result.Message);
                
            }
            return result;
        }

        public static List<LocationInfo> Getlocationwork(LocationworkRequest request)
        {
            VOLContext db = new VOLContext();
            ResultMaterstateUp result = new ResultMaterstateUp();
            IRepositories.Ibase_ware_locationRepository ware_LocationRepository = new base_ware_locationRepository(db);
            List<LocationInfo> Hlist = new List<LocationInfo>();
            try
            {
                // Reads go through the connected "1号AGV" clients of each polarity. A missing
                // client throws, and the empty handler returns the entries gathered so far.
                List<PLCClient> Clients1 = Clients;
                PLCClient z = Clients1.Find(v => v.PLCName == "正极1号AGV");
                PLCClient f = Clients1.Find(v => v.PLCName == "负极1号AGV");
                if (string.IsNullOrEmpty(request.PLCDescroption))
                {
                    // Without a filter, down codes are taken for CBJ, ZZLJ and JJK locations, and
                    // upper codes for the other HCJ locations. A location matching both rules
                    // appears twice.
                    List<string> ZJ_down = ware_LocationRepository.Find(f => (f.down_code.Contains("CBJ") || f.upper_code.Contains("ZZLJ") || f.upper_code.Contains("JJK"))).Select(s => s.down_code).ToList();
                    List<string> ZJ_upper = ware_LocationRepository.Find(w => (!w.upper_code.Contains("CBJ") && w.upper_code.Contains("HCJ"))).Select(s => s.upper_code).ToList();

                    string D = "";
                    foreach (string item in ZJ_down)
                    {
                        // Codes containing ZJSL or ZJXL are read through the positive client, and
                        // all others through the negative one.
                        if (item.Contains("ZJSL") || item.Contains("ZJXL"))
                        {
                            LocationInfo location = new LocationInfo();
                            D = z.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.Position), item).ToString();
                            location.Devid = item;
                            location.name = z.PLCName;
                            // Position "1" becomes "空" and "2" becomes "有货". Any other value is
                            // passed through as read.
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                        else
                        {
                            LocationInfo location = new LocationInfo();
                            D = f.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.Position), item).ToString();
                            location.Devid = item;
                            location.name = f.PLCName;
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                    }
                    foreach (string item in ZJ_upper)
                    {
                        if (item.Contains("ZJSL") || item.Contains("ZJXL"))
                        {
                            LocationInfo location = new LocationInfo();
                            D = z.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.Position), item).ToString();
                            location.Devid = item;
                            location.name = z.PLCName;
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                        else
                        {
                            LocationInfo location = new LocationInfo();
                            D = f.ReadValue(Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.Position), item).ToString();
                            location.Devid = item;
                            location.name = f.PLCName;
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                    }

                }
                else
                {
                    // With a filter, locations whose codes contain the given text are listed. The
                    // positive client is chosen by upper_code ZJSL or down_code ZJXL.
                    List<base_ware_location> ZJ_list = ware_LocationRepository.Find(f => f.upper_code.Contains(request.PLCDescroption) || f.down_code.Contains(request.PLCDescroption));
                    //D空闲
                    string D = "";

                    string A1 = "";

                    foreach (var item in ZJ_list)
                    {
                        string plcConfig = Enum.GetName(typeof(ConveyorLineInfoDBName), ConveyorLineInfoDBName.Position);
                        if (item.upper_code.Contains("ZJSL") || item.down_code.Contains("ZJXL"))
                        {
                            // CBJ, ZZLJ and JJK locations are read at their down code and the rest
                            // at their upper code, the same split as the unfiltered lists.
                            if (item.down_code.Contains("CBJ") || item.upper_code.Contains("ZZLJ")|| item.upper_code.Contains("JJK"))
                            {
                                D = z.ReadValue(plcConfig, item.down_code).ToString();
                                A1 = item.down_code;
                            }
                            else
                            {
                                D = z.ReadValue(plcConfig, item.upper_code).ToString();
                                A1 = item.upper_code;
                            }

                            LocationInfo location = new LocationInfo();
                            location.Devid = A1;
                            location.name = z.PLCName;
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                        else
                        {
                            if (item.down_code.Contains("CBJ") || item.upper_code.Contains("ZZLJ") || item.upper_code.Contains("JJK"))
                            {
                                D = f.ReadValue(plcConfig, item.down_code).ToString();
                                A1 = item.down_code;
                            }
                            else
                            {
                                D = f.ReadValue(plcConfig, item.upper_code).ToString();
                                A1 = item.upper_code;
                            }
                            LocationInfo location = new LocationInfo();
                            location.Devid = A1;
                            location.name = f.PLCName;
                            if (D == "1")
                            {
                                D = "空";
                            }
                            else if (D == "2")
                            {
                                D = "有货";
                            }
                            location.iswork = D;
                            Hlist.Add(location);
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
            return Hlist;
        }

        public static ResultMaterstateUp DeleteTask(MESDeleteRequest request)
        {
            VOLContext context = new VOLContext();
            ResultMaterstateUp re = new ResultMaterstateUp();
            IRepositories.Ibase_ware_locationRepository locationRepository = new base_ware_locationRepository(context);
            IRepositories.Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(context);//注入
            IRepositories.Idt_agvtask_htyRepository agvtask_HtyRepository = new dt_agvtask_htyRepository(context);
            try
            {
                WriteLog.Info("删除任务MES调我们的接口").Write(request.taskid + "\t" + DateTime.Now, "DeleteTask");
                // The first three characters are removed so the prefixed id matches the stored
                // task number.
                if (request.taskid.Contains("GH-"))
                {
                    request.taskid = request.taskid.Remove(0, 3);
                }
                dt_agvtask agvtask = agvtaskRepository.FindFirst(v => v.agv_tasknum == request.taskid);
                if (agvtask == null)
                {
                    // An unknown task counts as already deleted and is answered with Code 0.
                    re.Code = 0;
                    re.Message = "没有当前任务号";
                    MESAPIInvoke.GetInterfaceInfo("DeleteTask", request.taskid, "", re.Code, re.Message);
                    return re;
                }
                // Each end that is a location is marked empty before the task is archived as
                // Cancel. An end such as "nou" or a winding machine is not a location.
                var location1 = locationRepository.FindFirst(f => f.down_code == agvtask.agv_fromaddress || f.upper_code == agvtask.agv_fromaddress);
                if (location1 != null)
                {
                    location1.location_state = LocationStateEnum.NoStock.ToString();
                    locationRepository.Update(location1, true);
                }
                var location2 = locationRepository.FindFirst(f => f.down_code == agvtask.agv_toaddress || f.upper_code == agvtask.agv_toaddress);
                if (location2 != null)
                {
                    location2.location_state = LocationStateEnum.NoStock.ToString();
                    locationRepository.Update(location2, true);
                }
                // The task is archived as Cancel before deletion. Stock records are left as they
                // are, unlike the PLC-confirmed cancel.
                agvtask_HtyRepository.AddTaskHistory(agvtask, OperateType.Cancel.ToString());
                agvtaskRepository.Delete(agvtask, true);
                re.Code = 0;
                MESAPIInvoke.GetInterfaceInfo("DeleteTask", request.taskid, "", re.Code, re.Message);
                WriteLog.Info("出库物料绑定MES调我们的接口").Write("结束，" + request.taskid + "\t" + DateTime.Now, "DeleteTask");

            }
            catch (Exception ex)
            {
                re.Code = 1;
                re.Message = ex.Message;
                MESAPIInvoke.GetInterfaceInfo("DeleteTask", request.taskid, "", re.Code, re.Message);
                WriteLog.Info("删除任务MES调我们的接口").Write("异常，" + request.taskid + "\t" + ex.Message + "\t" + DateTime.Now, "DeleteTask");
            }
            return re;
        }
        public static ResultMaterstateUp DeleteZHXBarCode()
        {
            ResultMaterstateUp result = new ResultMaterstateUp();
            try
            {
                VOLContext db = new VOLContext();
                WebResponseContent content = new WebResponseContent();

                IRepositories.Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(db);//注入
                IRepositories.Ibill_group_stockRepository group_StockRepository = new bill_group_stockRepository(db);

                // Row 1 holds the ';'-joined barcode list that UpdateAGVTaskState appends to for
                // positive-side logistics-line deliveries. One call removes its two oldest entries
                // and their stock records.
                content = tasknumberRep.DbContextBeginTransaction(() =>
                {
                    string num = "";
                    dt_task_number task_number1 = tasknumberRep.FindFirst(v => v.taskno == 1);
                    WriteLog.Info("没有删除之前的正极烘箱条码").Write(task_number1 + "\t" + DateTime.Now, "没有删除之前的正极烘箱条码");

                    string[] BarCodelist = task_number1.numtype.Split(";");
                    // Up to one stored entry splits into at most two parts. The row is cleared and
                    // every part is looked up and deleted. For example, "a;" gives ["a",""] and
                    // removes stock "a".
                    if (BarCodelist.Length <= 2)
                    {
                        task_number1.numtype = "";
                        tasknumberRep.Update(task_number1, true);
                        for (int i = 1; i <= BarCodelist.Length; i++)
                        {
                            bill_group_stock stock = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[i - 1]);
                            if (stock != null)
                            {
                                group_StockRepository.Delete(stock, true);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise parts from the third on are kept. For example, "a;b;c;" keeps
                        // "c;", and stocks "a" and "b" are deleted below.
                        for (int i = 2; i < BarCodelist.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(BarCodelist[i]))
                            {
                                num = num + BarCodelist[i] + ";";
                            }
                        }
                        task_number1.numtype = num;
                        tasknumberRep.Update(task_number1, true);

                        bill_group_stock stock1 = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[0]);
                        if (stock1 != null)
                        {
                            group_StockRepository.Delete(stock1, true);
                        }
                        bill_group_stock stock2 = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[1]);
                        if (stock2 != null)
                        {
                            group_StockRepository.Delete(stock2, true);
                        }
                    }
                    result.Code = 0;
                    return WebResponseContent.Instance.OK();
                });
                if (!content.Status)
                {
                    result.Code = 1;
                    result.Message = content.Message;
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown to the caller rather than returned as Code 1.
                throw;
            }
            return result;
        }
        public static ResultMaterstateUp DeleteFHXBarCode()
        {
            ResultMaterstateUp result = new ResultMaterstateUp();
            try
            {
                VOLContext db = new VOLContext();
                WebResponseContent content = new WebResponseContent();

                IRepositories.Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(db);//注入
                IRepositories.Ibill_group_stockRepository group_StockRepository = new bill_group_stockRepository(db);

                // Same two-entry removal as DeleteZHXBarCode, applied to row 2, which collects the
                // barcodes of non-positive-side logistics-line deliveries.
                content = tasknumberRep.DbContextBeginTransaction(() =>
                {
                    string num = "";
                    dt_task_number task_number1 = tasknumberRep.FindFirst(v => v.taskno == 2);
                    WriteLog.Info("没有删除之前的负极烘箱条码").Write(task_number1 + "\t" + DateTime.Now, "没有删除之前的负极烘箱条码");

                    string[] BarCodelist = task_number1.numtype.Split(";");
                    // At most one stored entry clears the row completely. Longer lists drop only
                    // the first two barcodes and their stock records.
                    if (BarCodelist.Length <= 2)
                    {
                        task_number1.numtype = "";
                        tasknumberRep.Update(task_number1, true);
                        for (int i = 1; i <= BarCodelist.Length; i++)
                        {
                            bill_group_stock stock = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[i - 1]);
                            if (stock != null)
                            {
                                group_StockRepository.Delete(stock, true);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 2; i < BarCodelist.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(BarCodelist[i]))
                            {
                                num = num + BarCodelist[i] + ";";
                            }
                        }
                        task_number1.numtype = num;
                        tasknumberRep.Update(task_number1, true);

                        bill_group_stock stock1 = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[0]);
                        if (stock1 != null)
                        {
                            group_StockRepository.Delete(stock1, true);
                        }
                        bill_group_stock stock2 = group_StockRepository.FindFirst(v => v.BarCode == BarCodelist[1]);
                        if (stock2 != null)
                        {
                            group_StockRepository.Delete(stock2, true);
                        }
                    }
                    result.Code = 0;
                    return WebResponseContent.Instance.OK();
                });
                if (!content.Status)
                {
                    result.Code = 1;
                    result.Message = content.Message;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

    }
}
