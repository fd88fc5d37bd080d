/*
 * Scheduled routines that turn PLC signals from presses and ovens into AGV transport tasks saved
 * through the repositories. Each of the three static methods is guarded by its own Interlocked
 * flag, so a call that arrives while the same method is still running returns at once, and the
 * finally block clears the flag even after an exception. A run creates one VOLContext shared by
 * all its repositories, walks a fixed list of PLC names found in WCSService.Clients, and reads
 * signals with ReadValue. It then checks existing tasks and location states and may ask the MES
 * calls before adding a dt_agvtask and marking locations InStock. Any exception ends the whole run
 * and is only logged, so equipment later in the list waits for the next call.
 */
using HslCommunication;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {
        /// <summary>
        /// Creates pickup tasks from the presses' unload points to an Empty location at a route
        /// end, once MES accepts the unload.
        /// </summary>
        public static void Z_GYSB_DownTask()
        {
            // Exchange returns the previous flag value: 0 means no run was active, so this call
            // claims the flag and goes on; 1 means another run holds it and this call does
            // nothing.
            if (Interlocked.Exchange(ref _readZGYDownSignalso, 1) == 0)
            {
                try
                {
                    // One context per run, passed to every repository below, so all reads and
                    // writes of this run go through the same VOLContext instance.
                    VOLContext _vOLContext = new VOLContext();
                    WebResponseContent webResponseContent = new WebResponseContent();
                    Idt_task_numberRepository repositoryTaskNumberRepository = new dt_task_numberRepository(_vOLContext);
                    // The service wraps the task-number repository, and GetTaskNumber is later
                    // given that same repository again.
                    dt_task_numberService task_NumberService = new dt_task_numberService(repositoryTaskNumberRepository);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(_vOLContext);
                    Ibase_routing_tableRepository routingRepository = new base_routing_tableRepository(_vOLContext);
                    bill_pda_groupdiskRepository billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(_vOLContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(_vOLContext);
                    bill_group_stockRepository billgroupStockRepository = new bill_group_stockRepository(_vOLContext);

                    // Presses are visited in this order on every run, so an earlier press gets the
                    // first chance at a free route end.
                    List<string> GYSBList = new List<string>() { "正极1号辊压机", "正极2号辊压机", "正极3号辊压机" };
                    // The AGV client is looked up once and reused to read the done signal at every
                    // route end below.
                    PLCClient hukouClient = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");
                    foreach (string item in GYSBList)
                    {
                        // A name with no configured client gives null and that press is skipped.
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == item);

                        if (plc != null)
                        {
                            // A task whose source is already this press's unload point means a
                            // pickup is pending, so the press's signals are not even read.
                            if ((agvRepository.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc)) == null)
                            {
                                string GYSB_getmaterieltype = plc.ReadValue(ConveyorLineInfoDBName.GYSB_GetMaterielType.ToString(), plc.PLCDescroption).ToString();
                                string GYSB_readrequest = plc.ReadValue(ConveyorLineInfoDBName.GYSB_PalletUnloadRequest.ToString(), plc.PLCDescroption).ToString();
                                // The raw signals are logged through GetEquipmentInfo before any
                                // decision, so they are recorded even when no task is created.
                                GetEquipmentInfo(plc.PLCDownLoc, GYSB_getmaterieltype, GYSB_readrequest);


                                //读取是否有出库请求信号
                                if (Convert.ToBoolean(GYSB_getmaterieltype))
                                {
                                    // Reached when the material-type signal converts to true; text
                                    // that is neither True nor False makes Convert.ToBoolean throw
                                    // and ends the run in the catch. The unload-request value goes
                                    // to MES, and a Code of 0 is the only answer that lets routing
                                    // go on.
                                    MESback mesback = DORDEBEX_Services.MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, GYSB_readrequest);
                                    if (mesback.Code == 0)
                                    {
                                        // Every route starting at this unload point is a
                                        // candidate, tried in the order Find returns them.
                                        List<base_routing_table> routes = routingRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList();
                                        foreach (var route in routes)
                                        {
                                            // The AGV client's done signal is read at each route
                                            // end and logged together with the press signals.
                                            string HKSB_readdone = hukouClient.ReadValue(ConveyorLineInfoDBName.HKSB_DownloadDone.ToString(), route.route_end).ToString();
                                            GetEquipmentInfo(plc.PLCDownLoc, GYSB_getmaterieltype, GYSB_readrequest, "", HKSB_readdone);
                                            // A done value of "2" rejects this route; any other
                                            // value, for example "0" or "1", goes on to the
                                            // location check.
                                            if (HKSB_readdone != "2")
                                            {
                                                // The target location is the first one whose
                                                // upper_code equals the route end.
                                                base_ware_location locdown = locRepository.FindFirst(v => v.upper_code == route.route_end, null);
                                                // An Empty location takes the pallet; any other
                                                // state moves on to the next route.
                                                if (locdown.location_state == LocationStateEnum.Empty.ToString())
                                                {
                                                    // The task starts in Create state with a placeholder
                                                    // material barcode and the material type MES
                                                    // returned; its number is "KH-" plus a number from
                                                    // the task-number service.
                                                    dt_agvtask model = new dt_agvtask
                                                    {
                                                        agv_materbarcode = "daiding",
                                                        agv_barcode = "",
                                                        agv_code = "正极1号AGV",
                                                        agv_createtime = System.DateTime.Now,
                                                        agv_fromaddress = route.route_began,
                                                        agv_grade = 1,
                                                        agv_materielid = mesback.MaterialType,
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + task_NumberService.GetTaskNumber(repositoryTaskNumberRepository, 1),
                                                        agv_taskstate = AGVTaskStatusEnum.Create.ToString(),
                                                        agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = route.route_end,//传入正极上料AGV点位
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1
                                                    };
                                                    // Marking the target InStock means later runs no
                                                    // longer see it as Empty, so the same end point is
                                                    // not given a second task.
                                                    locdown.location_state = LocationStateEnum.InStock.ToString();
                                                    locRepository.Update(locdown, true);
                                                    agvRepository.Add(model, true);
                                                    WriteLog.Info("Z_GYSB_DownTask").Write("Z_GYSB_DownTask" + model.agv_tasknum + DateTime.Now.ToString(), "Z_GYSB_DownTask");
                                                    // Stops after the first route that gets a task; the
                                                    // remaining routes of this press are not tried,
                                                    // while the loop over presses carries on.
                                                    break;//只下发一次策略
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a failed PLC read or conversion, stops the rest of
                    // the press list for this run and is only written to the log.
                    WriteLog.Info("Z_GYSB_DownTask").Write("Z_GYSB_DownTask" + ex.Message + DateTime.Now.ToString(), "Z_GYSB_DownTask");
                }
                finally
                {
                    // Clearing the flag here lets the next scheduled call run even when this one
                    // threw.
                    Interlocked.Exchange(ref  _readZGYDownSignalso, 0);
                }
            }
        }

        /// <summary>
        /// 任务下发
        /// </summary>
        public static void Z_GYSB_UpTask()
        {
            // Same single-run guard as the unload method, using its own flag so both can run at
            // the same time.
            if (Interlocked.Exchange(ref _readZGYUPSignalso, 1) == 0)
            {
                try
                {
                    VOLContext _vOLContext = new VOLContext();
                    WebResponseContent webResponseContent = new WebResponseContent();
                    Idt_task_numberRepository repositoryTaskNumberRepository = new dt_task_numberRepository(_vOLContext);
                    dt_task_numberService task_NumberService = new dt_task_numberService(repositoryTaskNumberRepository);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(_vOLContext);
                    Ibase_routing_tableRepository routingRepository = new base_routing_tableRepository(_vOLContext);
                    bill_pda_groupdiskRepository billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(_vOLContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(_vOLContext);
                    bill_group_stockRepository billgroupStockRepository = new bill_group_stockRepository(_vOLContext);
                    // The history repository tells when this press was last served, which decides
                    // whether the PLC's isnoagv flag is read.
                    Idt_agvtask_htyRepository dt_Agvtask_HtyRepository = new dt_agvtask_htyRepository(_vOLContext);
                    List<string> GYSBList = new List<string>() { "正极1号辊压机", "正极2号辊压机", "正极3号辊压机" };
                    PLCClient agvclient = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");


                    foreach (string item in GYSBList)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == item);

                        if (plc != null)
                        {
                            // A task already heading to this press's feed point blocks any new
                            // feed request; everything below runs with agv null.
                            dt_agvtask? agv = agvRepository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption);
                            if (agv == null)
                            {
                                string GYSB_GetEnable = plc.ReadValue(ConveyorLineInfoDBName.GYSB_GetEnable.ToString(), plc.PLCDescroption).ToString();
                                // The enable signal is compared as text: "False" just logs and
                                // skips the press, and any other text counts as enabled.
                                if (GYSB_GetEnable == "False")
                                {
                                    GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + GYSB_GetEnable, "", "");
                                }
                                else
                                {

                                    // Takes the latest finished task to this press, ignoring
                                    // manual deletions; a press with no such history yet counts
                                    // as served long ago.
                                    dt_agvtask_hty hty = dt_Agvtask_HtyRepository.Find(f => f.agv_toaddress == plc.PLCDescroption && f.agv_operatetype != "ManualDeletion").OrderByDescending(o => o.agv_finishedtime).FirstOrDefault();
                                    // isnoagv stays "False" unless the time check allows reading
                                    // it; while it is "False" the direct-release branch is off and
                                    // JJK requests go to the route start.
                                    string isnoagv = "False";
                                    // Example: a last finish 3 minutes ago gives 3, which is not
                                    // above 5, so the PLC flag is not read; at 6 minutes, or with
                                    // no history at all, it is read.
                                    if (hty == null || (DateTime.Now - Convert.ToDateTime(hty.agv_finishedtime)).TotalMinutes > 5)
                                    {
                                        isnoagv = plc.ReadValue(ConveyorLineInfoDBName.Isnoagv.ToString(), plc.PLCDescroption).ToString();
                                    }
                                    // The feed material type requested by the press; it is
                                    // compared with stock rows and sent to MES below.
                                    string GYSB_getmaterieltypeup = plc.ReadValue(ConveyorLineInfoDBName.GYSB_GetMaterielTypeUp.ToString(), plc.PLCDescroption).ToString();
                                    if (GYSB_getmaterieltypeup == null)
                                    {
                                        GetEquipmentInfo(plc.PLCDescroption, "", GYSB_getmaterieltypeup, "", "");
                                    }
                                    else
                                    {
                                        // This second value is only passed to MES and to the
                                        // equipment log and takes no part in the local decisions.
                                        string GYSB_readrequestup = plc.ReadValue(ConveyorLineInfoDBName.GYSB_getmaterielDT.ToString(), plc.PLCDescroption).ToString();

                                        // The route ending at this press gives the pickup point,
                                        // and the source location is the first whose upper or down
                                        // code equals that route start.
                                        base_routing_table route = routingRepository.FindFirst(f => f.route_end == plc.PLCDescroption);
                                        base_ware_location fromaddress = locRepository.FindFirst(f => f.upper_code == route.route_began || f.down_code == route.route_began);

                                        // The AGV client's done signal at the route start must be
                                        // "1" for the JJK request path.
                                        string HKSB_downready = agvclient.ReadValue(ConveyorLineInfoDBName.HKSB_DownloadDone.ToString(), route.route_began).ToString();
                                        GetEquipmentInfo(plc.PLCDescroption, isnoagv, GYSB_getmaterieltypeup, GYSB_readrequestup, HKSB_downready);
                                        // requestFJJK is a shared lock object of this class, so
                                        // checking for pending JJK tasks and adding a new one are
                                        // one step against any other code locking it; two callers
                                        // cannot both see no task and both create one.
                                        lock (requestFJJK)
                                        {
                                            if (HKSB_downready == "1")
                                            {
                                                // An Empty source means the press has nothing
                                                // waiting to take, so material is requested from the
                                                // JJK store instead.
                                                if (fromaddress.location_state == LocationStateEnum.Empty.ToString())
                                                {
                                                    // && binds tighter than ||, so this matches a task
                                                    // to a JJK point from a ZJ point, or a task from
                                                    // "nou" to a point containing both HCJ and ZJ; any
                                                    // such task blocks a new request.
                                                    if (agvRepository.FindFirst(f => f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("ZJ") || f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("ZJ")) == null)
                                                    {

                                                        // The store location is matched by its down or upper
                                                        // code, and both it being Empty and the AGV done
                                                        // signal at ZJXL-JJK001 being "1" are required
                                                        // below.
                                                        var jjkloc = locRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001");//一楼夹紧料库
                                                        var HKSB_readdownAgvready = agvclient.ReadValue(ConveyorLineInfoDBName.HKSB_DownloadDone.ToString(), "ZJXL-JJK001").ToString();//读取AGV状态

                                                        if (jjkloc.location_state == LocationStateEnum.Empty.ToString() && HKSB_readdownAgvready == "1")
                                                        {
                                                            // The request task starts in WaitStockOut with
                                                            // source "nou", so it waits for stock from MES; its
                                                            // destination is set next.
                                                            var agvtask = new dt_agvtask
                                                            {
                                                                agv_materbarcode = "daiding",
                                                                agv_barcode = "",
                                                                agv_code = "正极1号AGV",
                                                                agv_createtime = System.DateTime.Now,
                                                                agv_fromaddress = "nou",
                                                                agv_grade = 1,
                                                                agv_materielid = GYSB_getmaterieltypeup,
                                                                agv_qty = 1,
                                                                agv_tasknum = "KH-" + task_NumberService.GetTaskNumber(repositoryTaskNumberRepository, 1),
                                                                agv_taskstate = AGVTaskStatusEnum.WaitStockOut.ToString(),
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 1
                                                            };
                                                            // Because agv is null here, isnoagv alone decides:
                                                            // "True" sends the task straight to the press point
                                                            // and "False" to the route start. bool.Parse throws
                                                            // on any other text, ending the run in the catch.
                                                            if (bool.Parse(isnoagv) && agv == null)
                                                            {//表示没有下发过请求的调整为直接放行
                                                                agvtask.agv_toaddress = plc.PLCDescroption;
                                                            }
                                                            else
                                                            {
                                                                agvtask.agv_toaddress = route.route_began;
                                                            }
                                                            // MES is asked for stock with type 1, the feed
                                                            // material type and the second signal; a null reply
                                                            // skips the press with nothing written, so the
                                                            // request is tried again on a later run.
                                                            var outNeedResult = MESAPIInvoke.OutNeedStosk(agvtask.agv_tasknum, null, 1, GYSB_getmaterieltypeup, GYSB_readrequestup, plc.PLCDescroption);
                                                            if (outNeedResult == null)
                                                            {
                                                                continue;
                                                            }
                                                            // The store-location lock, the optional source lock
                                                            // and the task insert run inside
                                                            // DbContextBeginTransaction together, and the lambda
                                                            // returns OK as its result.
                                                            locRepository.DbContextBeginTransaction(() =>
                                                            {
                                                                jjkloc.location_state = LocationStateEnum.InStock.ToString();
                                                                locRepository.Update(jjkloc, true);
                                                                // For an HCJ destination the press's source location
                                                                // is also set InStock, so later runs neither request
                                                                // for it again nor release from it while this trip
                                                                // is pending.
                                                                if (agvtask.agv_toaddress.Contains("HCJ"))//表示去烘烤  需要锁定滚压的库位
                                                                {
                                                                    fromaddress.location_state = LocationStateEnum.InStock.ToString();
                                                                    locRepository.Update(fromaddress, true);
                                                                }
                                                                //登录AGV
                                                                agvRepository.Add(agvtask, true);
                                                                WriteLog.Info("Z_GYSB_UpTask").Write("Z_GYSB_UpTask" + agvtask.agv_tasknum + DateTime.Now.ToString(), "Z_GYSB_UpTask");

                                                                return WebResponseContent.Instance.OK();
                                                            });

                                                            // Once a request is made, the direct-release check
                                                            // is skipped for this press and the loop moves on.
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Direct release is tried when the JJK path did not
                                        // continue, for example because the done signal was not
                                        // "1", and the PLC flag read "True".
                                        if (bool.Parse(isnoagv) && agv == null)//表示没有下发过请求的调整为直接放行
                                        {
                                            // Takes the newest group-stock row for the source
                                            // location; with none, nothing is released.
                                            bill_group_stock? billgroup = billgroupStockRepository.Find(f => f.location_id == fromaddress.id)
                                                                                                  .OrderByDescending(o => o.created_time).FirstOrDefault();

                                            // Both the Free state and a matching material type are
                                            // needed; if the press asks for one type and the
                                            // newest stock row holds another, no task is made.
                                            if (fromaddress.location_state == LocationStateEnum.Free.ToString() && billgroup?.MaterialType == GYSB_getmaterieltypeup)
                                            {
                                                // This task carries the real pallet barcode from the
                                                // stock row and starts in Create state, going from
                                                // the route start straight to the press.
                                                dt_agvtask model = new dt_agvtask
                                                {
                                                    agv_materbarcode = billgroup.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "正极1号AGV",
                                                    agv_createtime = System.DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = GYSB_getmaterieltypeup,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + task_NumberService.GetTaskNumber(repositoryTaskNumberRepository, 1),
                                                    agv_taskstate = AGVTaskStatusEnum.Create.ToString(),
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = plc.PLCDescroption,//传入正极上料AGV点位
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                // The task is added before the source is marked
                                                // InStock, and the two saves are separate calls
                                                // rather than one transaction.
                                                agvRepository.Add(model, true);
                                                WriteLog.Info("Z_GYSB_UpTask").Write("Z_GYSB_UpTask接口调用开始" + model.agv_tasknum + DateTime.Now.ToString(), "Z_GYSB_UpTask");
                                                fromaddress.location_state = LocationStateEnum.InStock.ToString();
                                                locRepository.Update(fromaddress, true);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the press loop for this run and is only logged.
                    WriteLog.Info("Z_GYSB_UpTask").Write("Z_GYSB_UpTask" + ex.Message + DateTime.Now.ToString(), "Z_GYSB_UpTask");
                }
                finally
                {
                    // Releases the guard so the next scheduled call can run, even after an
                    // exception.
                    Interlocked.Exchange(ref _readZGYUPSignalso, 0);
                }

            }
        }
        /// <summary>
        /// Scans the ovens in list order and, for the first one that is enabled, idle and
        /// signalling material type 5, creates four WaitStockOut tasks through MES and then clears
        /// that oven's enable signal.
        /// </summary>
        public static void Z_HKSB_UpTask()
        {
            // Same single-run guard, with a flag of its own for the oven scan.
            if (Interlocked.Exchange(ref _readZHKUPSignalso, 1) == 0)
            {
                try
                {
                    VOLContext _vOLContext = new VOLContext();
                    WebResponseContent webResponseContent = new WebResponseContent();
                    Idt_task_numberRepository repositoryTaskNumberRepository = new dt_task_numberRepository(_vOLContext);
                    dt_task_numberService task_NumberService = new dt_task_numberService(repositoryTaskNumberRepository);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(_vOLContext);
                    Ibase_routing_tableRepository routingRepository = new base_routing_tableRepository(_vOLContext);
                    bill_pda_groupdiskRepository billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(_vOLContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(_vOLContext);
                    bill_group_stockRepository billgroupStockRepository = new bill_group_stockRepository(_vOLContext);


                    // Every ZJSL-side and FJSL-side oven is listed here, and earlier names get
                    // priority when several are ready in the same run.
                    List<string> HKSBList = new List<string>() { "正极3号烘烤机", "正极4号烘烤机", "正极5号烘烤机", "正极6号烘烤机", "正极7号烘烤机", "正极8号烘烤机", "正极9号烘烤机", "正极10号烘烤机", "负极3号烘烤机", "负极4号烘烤机", "负极5号烘烤机", "负极6号烘烤机", "负极7号烘烤机", "负极8号烘烤机", "负极9号烘烤机", "负极10号烘烤机" };
                    foreach (string item in HKSBList)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == item);

                        if (plc != null)
                        {
                            // A task from a point containing KPHLX to this oven means a return
                            // trip is under way, so the state is logged and no request is made.
                            if (agvRepository.FindFirst(f => f.agv_fromaddress.Contains("KPHLX") && f.agv_toaddress == plc.PLCDescroption) != null)
                            {
                                GetEquipmentInfo(plc.PLCDescroption, "", "当前有烘箱回流任务", "", "");
                                continue;
                            }

                            string hksb_jobenable = plc.ReadValue(ConveyorLineInfoDBName.HKSB_GetEnable.ToString(), plc.PLCDescroption).ToString();
                            // Enable is compared as text; "False" logs and skips, and any other
                            // value goes on.
                            if (hksb_jobenable == "False")
                            {
                                GetEquipmentInfo(plc.PLCDescroption, "", "烘箱启用工单为" + hksb_jobenable, "", "");
                                continue;
                            }
                            var agvtasks = new List<dt_agvtask>();
                            // The oven's side is chosen by ZJSL in its point name, and any other
                            // name is treated as the FJSL side.
                            if (plc.PLCDescroption.Contains("ZJSL"))
                            {
                                // Tasks store their oven's point in agv_remark, so this finds
                                // pending requests of any oven on the same side; a single such
                                // task holds back every oven of that side.
                                agvtasks = agvRepository.Find(f => f.agv_remark.Contains("ZJSL") && f.agv_taskstate == AGVTaskStatusEnum.WaitStockOut.ToString()).ToList();

                            }
                            else
                            {
                                agvtasks = agvRepository.Find(f => f.agv_remark.Contains("FJSL") && f.agv_taskstate == AGVTaskStatusEnum.WaitStockOut.ToString()).ToList();
                            }
                            if (agvtasks.Count >= 1)
                            {
                                continue;
                            }

                            // A group-stock row tagged with this oven's point in Remark1 also
                            // blocks a new request.
                            var ishave = billgroupStockRepository.Find(v => v.Remark1 == plc.PLCDescroption).ToList();
                            if (ishave.Count >= 1)
                            {
                                continue;
                            }
                            string HKSB_readgetmaterieltype = plc.ReadValue(ConveyorLineInfoDBName.HKSB_GetMaterielType.ToString(), plc.PLCDescroption).ToString();
                            GetEquipmentInfo(plc.PLCDescroption, HKSB_readgetmaterieltype);
                            // A material-type reading of "5" is the only value that starts a
                            // request; other readings are logged above and skipped.
                            if (HKSB_readgetmaterieltype != "5")
                            {
                                continue;
                            }
                            WebResponseContent content = new WebResponseContent();
                            // All four numbers are drawn before any task is built, each by its own
                            // GetTaskNumber call.
                            string[] taskNumbers = Enumerable.Range(0, 4).Select(i => task_NumberService.GetTaskNumber(repositoryTaskNumberRepository, 1)).ToArray();
                            // Creates four WaitStockOut tasks for the oven. Each takes one of the
                            // four numbers drawn above, and each stays unplaced ("nou") until later
                            // assignment.
                            for (int i = 0; i < 4; i++)
                            {
                                // Source and destination stay "nou" and the material id is empty,
                                // while agv_remark ties the task to this oven for the checks
                                // above.
                                dt_agvtask model = new dt_agvtask
                                {
                                    agv_materbarcode = "daiding",
                                    agv_barcode = "",
                                    agv_createtime = System.DateTime.Now,
                                    agv_realesstime = System.DateTime.Now,
                                    agv_fromaddress = "nou",
                                    agv_grade = 1,
                                    agv_materielid = "",
                                    agv_qty = 1,
                                    agv_tasknum = "KH-" + taskNumbers[i],
                                    agv_taskstate = AGVTaskStatusEnum.WaitStockOut.ToString(),
                                    agv_tasktype = "TaskType_Outbound",
                                    agv_toaddress = "nou",
                                    agv_userid = "WCS",
                                    agv_worktype = 1,
                                    agv_remark = plc.PLCDescroption
                                };
                                // ZJSL ovens get the first AGV code and the four ZX locations; the
                                // other ovens get the second code and the four FX locations.
                                if (plc.PLCDescroption.Contains("ZJSL"))
                                {
                                    model.agv_code = "正极1号AGV";
                                    List<string> loc = new List<string>() { "ZXD0201", "ZXC0201", "ZXB0201", "ZXA0201" };
                                    // MES is called with type 3, this task's number and the four
                                    // locations; the task is saved only after a non-null reply.
                                    var positiveResult = MESAPIInvoke.OutNeedStosk(model.agv_tasknum, loc, 3, "", "", plc.PLCDescroption);
                                    if (positiveResult == null)
                                    {
                                        // The throw ends the run in the catch: tasks already added
                                        // for this oven stay, the enable signal is not cleared,
                                        // and the pending WaitStockOut check keeps the side
                                        // blocked while those tasks remain.
                                        throw new Exception("失败,任务号:" + model.agv_tasknum);
                                    }
                                    agvRepository.Add(model, true);
                                    WriteLog.Info("Z_HKSB_UpTask").Write("Z_HKSB_UpTask" + model.agv_tasknum + DateTime.Now.ToString(), "Z_HKSB_UpTask");
                                }
                                else
                                {
                                    model.agv_code = "负极1号AGV";
                                    List<string> loc = new List<string>() { "FXD0201", "FXC0201", "FXB0201", "FXA0201" };
                                    var negativeResult = MESAPIInvoke.OutNeedStosk(model.agv_tasknum, loc, 3, "", "", plc.PLCDescroption);
                                    if (negativeResult == null)
                                    {
                                        // Same failure path as on the ZJSL side; if it happens on
                                        // the first task nothing was added, so the oven is tried
                                        // again next run.
                                        throw new Exception("失败,任务号:" + model.agv_tasknum);
                                    }
                                    agvRepository.Add(model, true);
                                    WriteLog.Info("Z_HKSB_UpTask").Write("Z_HKSB_UpTask" + model.agv_tasknum + DateTime.Now.ToString(), "Z_HKSB_UpTask");
                                }


                            }
                            // Writing false stops this oven from being picked again while its
                            // enable signal reads "False"; the break then ends the oven loop, so
                            // at most one oven is served per run.
                            plc.WriteValue(ConveyorLineInfoDBName.HKSB_GetEnable.ToString(), plc.PLCDescroption, false);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed MES reply or PLC access lands here, is logged, and ends the scan
                    // for this run.
                    WriteLog.Info("Z_HKSB_UpTask").Write("Z_HKSB_UpTask" + ex.Message + DateTime.Now.ToString(), "Z_HKSB_UpTask");
                }
                finally
                {
                    // Releases the oven-scan guard so the next scheduled call can run.
                    Interlocked.Exchange(ref _readZHKUPSignalso, 0);
                }
            }
        }
    }
}
