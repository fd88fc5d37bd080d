/*
 * Creates AGV transport tasks on a timer for the positive (Z) and negative (F) electrode lines,
 * using PLC signals and the state of database locations. ZF_WLX_DownTask reads two unload-request
 * flags from the lift PLC for the two logistics-line points. When a line requests and has no open
 * AGV task, it picks the next free 0101 location in a fixed rotation, reserves it and adds an
 * outbound task. ZF_XJJK_DownTask checks eight workstations through the AGV PLCs and asks MES for
 * an empty pallet for any idle, free station without an open task. Each method holds its own
 * Interlocked flag, so an overlapping call returns at once instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.BaseProvider;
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
        /// 正极物流线任务下达
        /// </summary>
        public static void ZF_WLX_DownTask()
        {
            // Exchange sets the flag to 1 and returns the old value, so only a caller that saw 0
            // runs the body. A concurrent or re-entrant call sees 1 and skips this whole pass; the
            // finally block resets the flag.
            if (Interlocked.Exchange(ref _readWLXSignalso, 1) == 0)
            {
               try
                {
                    // All repositories share this one context, so the location update and the task
                    // insert below go through the same database context.
                    VOLContext vol = new VOLContext();
                    Idt_task_numberRepository dt_Task_NumberRepository = new dt_task_numberRepository(vol);
                    dt_task_numberService dt_Task_NumberService = new dt_task_numberService(dt_Task_NumberRepository);
                    Idt_agvtaskRepository Repository = new dt_agvtaskRepository(vol);
                    Ibase_routing_tableRepository repos = new base_routing_tableRepository(vol);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(vol);
                    Idt_agvtask_htyRepository htyRepository = new dt_agvtask_htyRepository(vol);
                    // The first item is served only by the Z branch and the second only by the F
                    // branch, because each name contains only one of the letters "Z" and "F".
                    var dbnames = new List<string>() { "ZJXL-WLX001","FJXL-WLX001" };
                    foreach (var item in dbnames)
                    {
                        // Both items use the same lift PLC client, which is looked up again on
                        // each pass through the loop. When it is not registered, nothing happens
                        // for that item.
                        var plcClient = WCSService.Clients.Find(v => v.PLCName == "正极提升机");
                        if (plcClient != null)
                        {
                            // Both request flags are read as text on every iteration, so each pass
                            // reads each one twice. Only zresult matters for the Z item and only
                            // fresult for the F item.
                            var zresult = plcClient.ReadValue(((ConveyorLineInfoDBName)76).ToString(), plcClient.PLCDescroption).ToString();
                            var fresult = plcClient.ReadValue(((ConveyorLineInfoDBName)77).ToString(), plcClient.PLCDescroption).ToString();
                            // Reports both request values under "WLX001" whether or not a task is
                            // created.
                            GetEquipmentInfo("WLX001" , "正极物流线下料请求:" + zresult, "负极物流线下料请求:" + fresult,"","");
                            // A task whose from or to address equals the line point blocks any new
                            // request for it. This keeps at most one open task per line.
                            if (Repository.FindFirst(v => v.agv_fromaddress == item || v.agv_toaddress == item) == null)
                            {
                                string oot = "";
                                bool flog = false;
                                base_ware_location find = new base_ware_location();
                                string last="";
                                // bool.Parse throws on any text other than true/false
                                // (case-insensitive). That exception goes to the outer catch and
                                // ends the rest of the pass.
                                if (bool.Parse(zresult) && item.Contains("Z")) 
                                {
                                    // The lock serialises this selection-and-reservation block
                                    // with any other code that locks requestZX. Two pickers
                                    // therefore cannot reserve the same ZX location.
                                    lock (requestZX)
                                    {
                                        // The values are reset inside the lock so nothing from an
                                        // earlier item carries into this selection.
                                        oot = ""; flog = false; find = new base_ware_location(); last = "";
                                        // Open tasks heading to any ZX address decide where the
                                        // rotation resumes. The newest one wins.
                                        List<dt_agvtask> locjss = Repository.Find(f => f.agv_toaddress.Contains("ZX"));
                                        if (locjss.Count() == 0)
                                        {
                                            // With no such history row yet, "A" counts as the row
                                            // used last, so the rotation starts at D.
                                            last = htyRepository.Find(f => f.agv_toaddress.Contains("ZX") && f.agv_toaddress.Contains("0101") && (f.agv_taskstate == "Finished" || f.agv_taskstate == "ManualCompletion")).OrderByDescending(o => o.agv_createtime).FirstOrDefault()?.agv_toaddress.Substring(2, 1) ?? "A";
                                        }
                                        else
                                        {
                                            // The letter at index 2 is the row of the newest open
                                            // task, e.g. "ZXC0101" gives "C".
                                            last = locjss.OrderByDescending(o => o.agv_createtime).First().agv_toaddress.Substring(2, 1);
                                        }
                                        // Rotation order is D → B → C → A and then back to D; the
                                        // search starts just after the last-used letter.
                                        var nums = new List<string>() { "ZXD0101", "ZXB0101", "ZXC0101", "ZXA0101" };
                                        int iratm = 0;
                                        for (int i = 0; i < nums.Count(); i++)
                                        {
                                            // At least one of the four locations must be in state
                                            // None. Otherwise the rotation loop below could never
                                            // find one.
                                            if (locRepository.FindFirst(f => f.upper_code == nums[i]).location_state == LocationStateEnum.None.ToString())
                                            {
                                                iratm = 1;
                                            }

                                        }
                                        if (iratm == 0)
                                        {
                                            // With all four occupied or reserved, this item is
                                            // skipped this pass and no task is created.
                                            continue;
                                        }
                                        // First finds the slot matching last and sets flog, then
                                        // takes the next free slot after it. Example: last="B", so
                                        // i=2 matches ZXB; C is checked at i=3 and A at i=4. If
                                        // neither is free, i resets to 0 and D is checked at the
                                        // next iteration.
                                        for (int i = 1; i < 5; i++)
                                        {
                                            if (flog)
                                            {
                                                find = locRepository.FindFirst(v => v.upper_code == nums[i - 1]);
                                                if (find.location_state == LocationStateEnum.None.ToString())
                                                {
                                                    oot = find.upper_code;
                                                    flog = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    // When the A slot (the list's end) is busy, setting
                                                    // i to 0 makes the loop increment wrap back to index
                                                    // 0 (D).
                                                    if (nums[i - 1].Contains("A")) { i = 0; }
                                                }
                                            }
                                            else
                                            {
                                                // Marks the slot whose code contains the last-used
                                                // letter; that slot itself is only checked again
                                                // after a full wrap.
                                                if (nums[i - 1].Contains(last))
                                                {
                                                    flog = true;
                                                    // When last is "A" its match sits at the end of the
                                                    // list, so the loop wraps to D at once.
                                                    if (last == "A") { i = 0; }
                                                }
                                            }
                                        }
                                        // oot stays empty when last matches none of the four
                                        // codes, because flog never turns true; then no task is
                                        // made.
                                        if (!string.IsNullOrEmpty(oot))
                                        {
                                            // 请求要料 每次只请求一个

                                            dt_agvtask task = new dt_agvtask
                                            {
                                                agv_materbarcode = "",
                                                agv_barcode = "",
                                                agv_code = "正极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = item,
                                                agv_grade = 1,
                                                agv_materielid = "",
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + dt_Task_NumberService.GetTaskNumber(dt_Task_NumberRepository, 1),
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = oot,
                                                agv_userid = "WCS",
                                                agv_worktype = 2

                                            };
                                            // find still holds the row that was chosen. Marking it
                                            // ReservedOutStock takes it out of the "None" check
                                            // for later passes.
                                            find.location_state = DORDEBEX_Common.LocationStateEnum.ReservedOutStock.ToString();
                                            locRepository.Update(find,true);
                                            // The reservation is written before the task is added,
                                            // both inside the lock.
                                            Repository.Add(task,true);
                                            WriteLog.Info("ZF_WLX_DownTask").Write("ZF_WLX_DownTask" + task.agv_tasknum+ DateTime.Now.ToString(), "ZF_WLX_DownTask");
                                        }
                                    }
                                }
                                else if (bool.Parse(fresult) && item.Contains("F"))
                                {
                                    // Mirrors the Z branch for the negative line, with its own
                                    // lock and the FX locations.
                                    lock (requestFX)
                                    {
                                        oot = "";
                                        flog = false;
                                        find = new base_ware_location();
                                        last = "";
                                        // Open tasks with an FX destination decide the starting
                                        // point of the FX rotation.
                                        List<dt_agvtask> locjss = Repository.Find(f => f.agv_toaddress.Contains("FX"));
                                        if (locjss.Count() == 0)
                                        {
                                            // With no history yet, the rotation starts at D.
                                            last = htyRepository.Find(f => f.agv_toaddress.Contains("FX") && f.agv_toaddress.Contains("0101") && (f.agv_taskstate == "Finished" || f.agv_taskstate == "ManualCompletion")).OrderByDescending(o => o.agv_createtime).FirstOrDefault()?.agv_toaddress.Substring(2, 1) ?? "A";
                                        }
                                        else
                                        {
                                            // e.g. "FXB0101" gives "B", so C is tried first.
                                            last = locjss.OrderByDescending(o => o.agv_createtime).First().agv_toaddress.Substring(2, 1);
                                        }
                                        // Same D → B → C → A rotation as the ZX list.
                                        var nums = new List<string>() { "FXD0101", "FXB0101", "FXC0101", "FXA0101" };

                                        int iratm = 0;
                                        // Sets iratm when any of the four FX locations is free;
                                        // with none free the item is skipped.
                                        for (int i = 0; i < nums.Count(); i++)
                                        {
                                            if (locRepository.FindFirst(f => f.upper_code == nums[i]).location_state == DORDEBEX_Common.LocationStateEnum.None.ToString() )
                                            {
                                                iratm = 1;
                                            }

                                        }
                                        if (iratm == 0)
                                        {
                                            continue;
                                        }
                                        // Same wrap-around search as the Z branch. Example:
                                        // last="C" tries A, then D, then B, then C itself.
                                        for (int i = 1; i < 5; i++)
                                        {
                                            if (flog)
                                            {
                                                find = locRepository.FindFirst(v => v.upper_code == nums[i - 1]);
                                                if (find.location_state == DORDEBEX_Common.LocationStateEnum.None.ToString())
                                                {
                                                    oot = find.upper_code;
                                                    flog = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    if (nums[i - 1].Contains("A")) { i = 0; }
                                                }
                                            }
                                            else
                                            {
                                                if (nums[i - 1].Contains(last))
                                                {
                                                    flog = true;
                                                    if (last == "A") { i = 0; }
                                                }
                                            }
                                        }
                                        // Creates a task only when the rotation found a free
                                        // location.
                                        if (!string.IsNullOrEmpty(oot))
                                        {
                                            // 请求要料 每次只请求一个
                                            dt_agvtask task = new dt_agvtask
                                            {
                                                agv_materbarcode = "",
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = item,
                                                agv_grade = 1,
                                                agv_materielid = "",
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + dt_Task_NumberService.GetTaskNumber(dt_Task_NumberRepository, 1),
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = oot,
                                                agv_userid = "WCS",
                                                agv_worktype = 2

                                            };
                                            // Reserves the chosen FX location before the task is
                                            // stored, so the next pass will not pick it again.
                                            find.location_state = DORDEBEX_Common.LocationStateEnum.ReservedOutStock.ToString();
                                            locRepository.Update(find, true);
                                            Repository.Add(task, true);
                                            WriteLog.Info("F_WLX_DownTask").Write("F_WLX_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_WLX_DownTask");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed bool.Parse or lookup, ends this pass for
                    // all remaining items. Only the message is logged.
                    WriteLog.Info("ZF_WLX_DownTask").Write("ZF_WLX_DownTask" + ex.Message + DateTime.Now.ToString(), "ZF_WLX_DownTask");

                }
                finally
                {
                    // Clears the guard even after an exception, so the next timer call can run.
                    Interlocked.Exchange(ref _readWLXSignalso, 0);
                }
            }
        }
          /// <summary>
          /// 定时请求小极卷库工位空托盘
          /// </summary>
        public static void ZF_XJJK_DownTask()
        {
            // A separate flag, so this job and ZF_WLX_DownTask can run at the same time but
            // neither overlaps itself.
            if (Interlocked.Exchange(ref _readXJJKSignalso, 1) == 0)
            {
                try
                {
                    VOLContext vol = new VOLContext();
                    WebResponseContent webResponse = new WebResponseContent();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(vol);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(vol);
                    Ibase_routing_tableRepository repos = new base_routing_tableRepository(vol);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(vol);
                    // The prefix of each station code chooses the AGV PLC client: ZJXL codes use
                    // the positive AGV and FJXL codes the negative one.
                    List<string> ZZLJLit = new List<string>() { "ZJXL-ZZLJ001", "ZJXL-ZZLJ004", "ZJXL-ZZLJ002", "ZJXL-ZZLJ003", "FJXL-ZZLJ001", "FJXL-ZZLJ002", "FJXL-ZZLJ003", "FJXL-ZZLJ004" };
                    PLCClient plcClient = null;
                    foreach (var ZZLJ in ZZLJLit)
                    {
                        // The location row is found by its down code; its upper_code is also used
                        // to detect an open task for the station.
                        base_ware_location location = locRepository.FindFirst(v => v.down_code == ZZLJ);
                        if (ZZLJ.Contains("ZJXL"))
                        {
                           // Looked up per station; the last found client stays in plcClient
                           // across iterations.
                           plcClient = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");
                            if (plcClient != null )
                            {
                                //判断AGV是否在对应工位
                                if (plcClient.ReadValue(((ConveyorLineInfoDBName)5).ToString(), ZZLJ).ToString() !="2")
                                {
                                    
                                    // At least one route ending at this station must exist for a
                                    // request to be made. The loop body does not depend on which
                                    // route it is.
                                    List<base_routing_table> ag = repos.Find(v => v.route_end == ZZLJ).ToList();
                                    foreach (base_routing_table route in ag)
                                    {
                                        // Blocks a new request while any task leaves from the
                                        // station or goes to it or its upper code.
                                        if (agvRepository.FindFirst(v => v.agv_fromaddress == ZZLJ || v.agv_toaddress == location.upper_code || v.agv_toaddress == ZZLJ) == null)
                                        {
                                            // Only a free location gets a request; a reserved one
                                            // already has a pallet on the way.
                                            if (location.location_state == LocationStateEnum.None.ToString())
                                            {

                                                // The request, reservation and task insert run
                                                // inside a transaction whose lambda returns a
                                                // WebResponseContent result.
                                                locRepository.DbContextBeginTransaction(() =>
                                                {
                                                  
                                                    //生产任务
                                                    dt_agvtask task = new dt_agvtask
                                                    {
                                                        agv_materbarcode = "",
                                                        agv_barcode = "",
                                                        agv_code = "正极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = "nou",
                                                        agv_grade =  1,
                                                        agv_materielid = "空托盘",
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                        agv_taskstate = "WaitStockOut",
                                                        agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = ZZLJ,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 2

                                                    };

                                                   // Candidate locations passed to MES, listed in the
                                                   // order D, C, B, A.
                                                   List<string> loc = new List<string>() { "ZXD0201", "ZXC0201", "ZXB0201", "ZXA0201" };
                                                    // 请求要料
                                                    var s = MESAPIInvoke.OutNeedStosk(task.agv_tasknum, loc, 3, "空托盘", "", "");

                                                    // A null MES reply returns an error before the
                                                    // location is reserved or the task added.
                                                    if (s == null)
                                                    {
                                                        return WebResponseContent.Instance.Error("正极小极卷库不通过要料申请");
                                                    }
                                                    // Reserving the location makes the state check above
                                                    // fail on later passes until the state changes
                                                    // again.
                                                    location.location_state = DORDEBEX_Common.LocationStateEnum.ReservedOutStock.ToString();
                                                    locRepository.Update(location, true);
                                                   
                                                    agvRepository.Add(task, true);
                                                    WriteLog.Info("ZF_XJJK_DownTask").Write("ZF_XJJK_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), "ZF_XJJK_DownTask");
                                                    return WebResponseContent.Instance.OK();
                                                });


                                                // Leaves the route loop after the first attempt,
                                                // whether MES accepted it or not, so each station
                                                // gets at most one request per pass.
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else if(ZZLJ.Contains("FJXL"))
                        {
                            // Negative-line stations use the negative AGV client; a missing client
                            // skips the station.
                            plcClient = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                            if (plcClient != null)
                            {
                                //判断AGV是否在对应工位
                                if (plcClient.ReadValue(((ConveyorLineInfoDBName)5).ToString(), ZZLJ).ToString() != "2")
                                {
                                    // Routes are filtered on route_end == ZZLJ, so the route_end
                                    // test below matches the same tasks as the ZZLJ test.
                                    foreach (var route in repos.Find(v => v.route_end == ZZLJ).ToList())
                                    {
                                        // Same open-task guard as the positive branch, blocking on
                                        // the station code and its location's upper code.
                                        if (agvRepository.FindFirst(v => v.agv_fromaddress == route.route_end || v.agv_toaddress == route.route_end || v.agv_toaddress == location.upper_code || v.agv_toaddress == ZZLJ) == null)
                                        {
                                            if (location.location_state == LocationStateEnum.None.ToString())
                                            {

                                                // Same transactional request as the positive branch,
                                                // with the FX empty-pallet locations.
                                                locRepository.DbContextBeginTransaction(() =>
                                                {
                                                   
                                                    //生产任务
                                                    dt_agvtask task = new dt_agvtask
                                                    {
                                                        agv_materbarcode = "",
                                                        agv_barcode = "",
                                                        agv_code = "负极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = "nou",
                                                        agv_grade = 1,
                                                        agv_materielid = "空托盘",
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                        agv_taskstate = "WaitStockOut",
                                                        agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = ZZLJ,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 2

                                                    };

                                                    // Negative-line candidates, in the same D, C, B, A
                                                    // order as the positive list.
                                                    List<string> loc = new List<string>() { "FXD0201", "FXC0201", "FXB0201", "FXA0201" };
                                                    // 请求要料
                                                    var s = MESAPIInvoke.OutNeedStosk(task.agv_tasknum, loc, 3, "空托盘", "", "");

                                                    // Without a MES reply nothing is reserved or stored,
                                                    // and the error result is returned from the lambda.
                                                    if (s == null)
                                                    {
                                                        return WebResponseContent.Instance.Error("负极小极卷库不通过要料申请");
                                                    }
                                                    // Marks the station's location reserved so later
                                                    // passes do not request a second pallet.
                                                    location.location_state = DORDEBEX_Common.LocationStateEnum.ReservedOutStock.ToString();
                                                    locRepository.Update(location, true);
                                                   
                                                    agvRepository.Add(task, true);
                                                    WriteLog.Info("ZF_XJJK_DownTask").Write("ZF_XJJK_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), "ZF_XJJK_DownTask");
                                                    return WebResponseContent.Instance.OK();
                                                });


                                                // Only one attempt per station per pass.
                                                break;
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
                    // One failing station ends the loop for all remaining stations in this pass;
                    // only the message is logged.
                    WriteLog.Info("ZF_XJJK_DownTask").Write("ZF_XJJK_DownTask" + ex.Message + DateTime.Now.ToString(), "ZF_XJJK_DownTask");
                }
                finally
                {
                    // Resets the guard in every case so later timer calls are not locked out.
                    Interlocked.Exchange(ref _readXJJKSignalso, 0);
                }


            }

        }
       

    }
}
