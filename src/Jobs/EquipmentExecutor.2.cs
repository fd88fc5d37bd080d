/*
 * Both methods poll PLC signals through WCSService.Clients and create dt_agvtask rows for the AGV
 * client, marking the base_ware_location rows involved as locked. Each is guarded by its own
 * Interlocked flag so that an overlapping call returns at once. Each pass builds a fresh
 * VOLContext that all of its repositories share. F_FQSB_UpTask feeds a machine in one of two ways:
 * a task from the store location, run inside a transaction callback after MES approval, or failing
 * that a task from the machine's cache position when the newest group stock there matches the
 * scanned batch. F_GYSB_DownTask asks MES to confirm unloading for each listed machine that has no
 * open pickup, then creates a task from the machine's unload position to the first route end that
 * qualifies. Any exception ends the pass and is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX;
using TORVOBEX.WCSClient;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {

        /// <summary>
        /// Runs one feed pass over the machines in SBorderly. It writes rows rather than returning
        /// anything, and it skips a machine that already has a task addressed to it or whose
        /// work-order enable signal reads "False".
        /// </summary>
        public static void F_FQSB_UpTask()
        {
            // Interlocked.Exchange sets the flag to 1 and returns the old value, so only a call
            // that found 0 enters. A call that overlaps a running pass returns without doing
            // anything, and the finally block puts the flag back to 0.
            if (Interlocked.Exchange(ref _readFFQUPSignalso, 1) == 0)
            {
                try
                {
                    // One context is shared by every repository below, so the task-number,
                    // location and task writes of a pass all go through it.
                    VOLContext vOLContext = new VOLContext();
                    WebResponseContent webResponseContent = new WebResponseContent();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(vOLContext);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(vOLContext);
                    Ibase_routing_tableRepository routingRepository = new base_routing_tableRepository(vOLContext);
                    bill_pda_groupdiskRepository grouddiskRepository = new bill_pda_groupdiskRepository(vOLContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(vOLContext);
                    Ibill_group_stockRepository bill_group_stockRepository = new bill_group_stockRepository(vOLContext);
                    Idt_agvtask_htyRepository agv_htyRepository = new dt_agvtask_htyRepository(vOLContext);
                    // The list holds a single name, so the break statements further down, which
                    // leave this loop, end the whole pass.
                    List<string> SBorderly = new List<string>() { "负机2号分切机" };
                    // This is looked up once per pass. If no client has this name, AGV is null and
                    // the first AGV.ReadValue throws, which the catch logs.
                    PLCClient AGV = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");

                    foreach (var FQSB in SBorderly)
                    {
                        // A machine with no connected client is skipped without any record.
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == FQSB);
                        if (plc != null)
                        {

                            // Any existing task whose destination is this machine blocks new work
                            // for it, so SBtask is always null inside the branch below.
                            dt_agvtask SBtask = agvRepository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption);
                            if (SBtask == null)
                            {
                                // The signal is compared as text, so only the exact string "False"
                                // disables the machine; any other value goes on.
                                string Enabling = plc.ReadValue(ConveyorLineInfoDBName.EnablingwOrder.ToString(), plc.PLCDescroption).ToString();
                                if (Enabling == "False")
                                {
                                    GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + Enabling, "", "");
                                    continue;
                                }
                                else
                                {

                                    // This takes the newest finished delivery to this slitter,
                                    // ignoring records closed as ManualDeletion; null when the
                                    // slitter has had none yet.
                                    var htystate = agv_htyRepository.Find(f => f.agv_toaddress == plc.PLCDescroption && f.agv_operatetype != "ManualDeletion").OrderByDescending(o => o.agv_finishedtime).FirstOrDefault();
                                    string isSBWork = "False";
                                    // The machine's auto/manual signal is only read once five
                                    // minutes have passed since the last delivery finished, or
                                    // at once when there was none. Inside that window isSBWork
                                    // stays "False", so neither direct-to-machine path below can
                                    // trigger.
                                    if (htystate == null || (DateTime.Now - Convert.ToDateTime(htystate.agv_finishedtime)).TotalMinutes > 5)
                                    {
                                        isSBWork = plc.ReadValue(ConveyorLineInfoDBName.IsNEAutoManual.ToString(), plc.PLCDescroption).ToString();
                                    }
                                    // batchNo is sent to MES as the batch, and the cache path
                                    // further down requires the group stock's MaterialType to
                                    // equal it.
                                    string batchNo = plc.ReadValue(ConveyorLineInfoDBName.NotSHScanCode.ToString(), plc.PLCDescroption).ToString();
                                    if (batchNo == null)
                                    {
                                        GetEquipmentInfo(plc.PLCDescroption, "", batchNo, "", "");
                                    }
                                    else
                                    {
                                        // processName is only passed on, to MES and to
                                        // GetEquipmentInfo.
                                        string processName = plc.ReadValue(ConveyorLineInfoDBName.UpimmediateScanFeedback.ToString(), plc.PLCDescroption).ToString();
                                        // The route ending at this machine gives its cache
                                        // position, route_began. If there is no such route, the
                                        // route.route_began accesses below throw and the catch
                                        // ends the pass.
                                        var route = routingRepository.FindFirst(f => f.route_end == plc.PLCDescroption);
                                        // The cache location is matched on either its upper or its
                                        // down code.
                                        var fromaddress = locRepository.FindFirst(f => f.upper_code == route.route_began || f.down_code == route.route_began);
                                        // This is the AGV request signal at the cache position;
                                        // only "1" lets the store path below start.
                                        string isrequestAGV = AGV.ReadValue(ConveyorLineInfoDBName.CacheOutMandrillReq.ToString(), route.route_began).ToString();
                                        GetEquipmentInfo(plc.PLCDescroption, isSBWork, batchNo, processName, isrequestAGV);

                                        // Holding requestFJJK keeps the existence check and the
                                        // insert below from interleaving with any other code that
                                        // locks the same object.
                                        lock (requestFJJK)
                                        {

                                            if (isrequestAGV == "1")
                                            {
                                                // The store path runs only while the cache location
                                                // shows 库存有货.
                                                if (fromaddress.location_state == LocationStateEnum.库存有货.ToString())
                                                {
                                                    // && binds tighter than ||, so this matches either a
                                                    // task from an FJ address to a JJK address, or a
                                                    // task from "nou" to an address containing both HCJ
                                                    // and FJ. Any such open task stops a second store
                                                    // delivery from being added.
                                                    if (agvRepository.FindFirst(f => f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("FJ") || f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("FJ")) == null)
                                                    {
                                                        // The store location is found by either of its two
                                                        // codes, and its AGV request signal is read at the
                                                        // FJXL-JJK001 code.
                                                        var jjkloc = locRepository.FindFirst(s => s.down_code == "FJXL-JJK001" || s.upper_code == "FJSL-JJK001");
                                                        string isreuestjjk = AGV.ReadValue(ConveyorLineInfoDBName.CacheOutMandrillReq.ToString(), "FJXL-JJK001").ToString();
                                                        // The store location must show 库存有货 and its request
                                                        // signal must be "1".
                                                        if (jjkloc.location_state == LocationStateEnum.库存有货.ToString() && isreuestjjk == "1")
                                                        {
                                                            // The WebResponseContent returned by the callback is
                                                            // not inspected, and the break below ends the loop
                                                            // whether or not MES approved.
                                                            locRepository.DbContextBeginTransaction(() =>
                                                            {
                                                                // The pickup is the literal "nou" and the material
                                                                // barcode is "daiding". The task starts in
                                                                // WaitStockOut, unlike the cache task further down,
                                                                // which starts in Create.
                                                                dt_agvtask add = new dt_agvtask
                                                                {

                                                                    agv_materbarcode = "daiding",
                                                                    agv_barcode = "",
                                                                    agv_code = "负极1号AGV",
                                                                    agv_createtime = DateTime.Now,
                                                                    agv_fromaddress = "nou",
                                                                    agv_grade = 1,
                                                                    agv_materielid = batchNo,
                                                                    agv_qty = 1,
                                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                                    agv_taskstate = TaskState.WaitStockOut.ToString(),
                                                                    agv_tasktype = TaskType.TaskType_Outbound.ToString(),
                                                                    agv_userid = "WCS",
                                                                    agv_worktype = 1,


                                                                };
                                                               // SBtask is null here, so only the auto/manual flag
                                                               // decides: "True" sends the delivery straight to the
                                                               // machine, anything else sends it to the cache
                                                               // position. bool.Parse throws for text other than
                                                               // True/False, and the catch logs that.
                                                               if(bool.Parse(isSBWork) && SBtask == null)
                                                                {
                                                                    add.agv_toaddress = plc.PLCDescroption;
                                                                }
                                                               else
                                                                {
                                                                    add.agv_toaddress = route.route_began;
                                                                }

                                                                // MES is asked for the stock under the new task
                                                                // number. A null answer returns an error before any
                                                                // location is locked or the task is added.
                                                                if (MESAPIInvoke.OutNeedStosk(add.agv_tasknum, null, 2, batchNo, processName, plc.PLCDescroption) == null)
                                                                {
                                                                    return WebResponseContent.Instance.Error("负极大极卷库不通过要料申请");
                                                                }
                                                                // Every approved delivery locks the store location.
                                                                jjkloc.location_state = LocationStateEnum.库存锁定.ToString();
                                                                locRepository.Update(jjkloc, true);
                                                                // The cache location is locked as well only when the
                                                                // chosen destination contains HCJ.
                                                                if (add.agv_toaddress.Contains("HCJ"))
                                                                {
                                                                    fromaddress.location_state = LocationStateEnum.库存锁定.ToString();
                                                                    locRepository.Update(fromaddress, true);
                                                                }
                                                                // The task row is written after both location
                                                                // updates, still inside the transaction callback.
                                                                agvRepository.Add(add, true);
                                                                WriteLog.Info($"F_FQSB_UpTask").Write($"F_FQSB_UpTask" + add.agv_tasknum + System.DateTime.Now.ToString(), "F_FQSB_UpTask");



                                                                return WebResponseContent.Instance.OK();

                                                            });
                                                            // Leaves the machine loop, so the cache-to-machine
                                                            // path below is not tried in the same pass.
                                                            break;
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                        // This is reached only when the store path did not break,
                                        // with the auto flag "True" and no task targeting the
                                        // machine.
                                        if (bool.Parse(isSBWork) && SBtask == null)
                                        {
                                            // This takes the newest group-stock record at the
                                            // cache location, null when it holds none. Its
                                            // barcode becomes the pickup barcode of the task.
                                            var add = bill_group_stockRepository.Find(f => f.location_id == fromaddress.id).OrderByDescending(o => o.created_time).FirstOrDefault();

                                            // A cache task needs the cache location marked 库存无货, a
                                            // group-stock record there, and that record's
                                            // MaterialType equal to the scanned batch. For
                                            // example, batchNo "B1" with the newest record's
                                            // MaterialType "B2" creates nothing this pass.
                                            if (fromaddress.location_state == LocationStateEnum.库存无货.ToString() && add != null && add.MaterialType == batchNo)
                                            {
                                                // The task goes from the cache position to the
                                                // machine, carries the group-stock barcode and
                                                // starts in Create.
                                                dt_agvtask add2 = new dt_agvtask
                                                {

                                                    agv_materbarcode = add.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                    agv_taskstate = TaskState.Create.ToString(),
                                                    agv_tasktype = TaskType.TaskType_Outbound.ToString(),
                                                    agv_toaddress = plc.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1,


                                                };
                                                // Here the task is added before the cache location
                                                // is locked, and neither write runs inside a
                                                // transaction callback.
                                                agvRepository.Add(add2, true);
                                                WriteLog.Info($"F_FQSB_UpTask").Write($"F_FQSB_UpTask接口调用开始" + add2.agv_tasknum + System.DateTime.Now.ToString(), "F_FQSB_UpTask");
                                                fromaddress.location_state = LocationStateEnum.库存锁定.ToString();
                                                locRepository.Update(fromaddress, true);
                                                // Ends the machine loop after one cache task.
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
                    // Any exception, whether a failed PLC read, a null lookup or a parse error,
                    // ends the whole pass, and only its message and a timestamp are logged.
                    WriteLog.Info($"F_FQSB_UpTask").Write($"F_FQSB_UpTask" + ex.Message + System.DateTime.Now.ToString(), "F_FQSB_UpTask");
                }
                finally
                {
                    // Releasing the flag in finally lets the next call run even after an
                    // exception.
                    Interlocked.Exchange(ref _readFFQUPSignalso, 0);
                }
            }

        }

        /// <summary>
        /// Runs one unload pass over three machines. It creates at most one task per machine,
        /// moving material from the machine's unload position (PLCDownLoc) to a route end.
        /// </summary>
        public static void F_GYSB_DownTask()
        {
            // This uses the same single-entry guard as the feed pass but with its own flag, so the
            // two passes can overlap each other while neither overlaps itself.
            if (Interlocked.Exchange(ref _readFGYDOWNSignalso, 1) == 0)
            {
                try
                {

                    VOLContext vOLContext = new VOLContext();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(vOLContext);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(vOLContext);
                    Ibase_routing_tableRepository routingRepository = new base_routing_tableRepository(vOLContext);
                    bill_pda_groupdiskRepository grouddiskRepository = new bill_pda_groupdiskRepository(vOLContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(vOLContext);                    
                    Idt_agvtask_htyRepository agv_htyRepository = new dt_agvtask_htyRepository(vOLContext);
                    bill_group_stockRepository bill_group_stockRepository = new bill_group_stockRepository(vOLContext);
                    equipmentRepository equipmentRep = new equipmentRepository(vOLContext);
                    
                    // Unlike in the feed pass, the break here leaves only the route loop, so every
                    // listed machine is examined in turn.
                    List<string> SBorderly = new List<string>() { "负极1号辊压机", "负极2号辊压机", "负极3号辊压机" };
                    PLCClient AGV = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");

                    foreach (var GYSB in SBorderly)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == GYSB);
                        if (plc != null)
                        {
                            // An open task that picks up at the unload position means a pickup is
                            // pending; it is tested after the time window below.
                            var AGVtask = agvRepository.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc);
                            // This takes the newest finished pickup from this press's unload
                            // position; null when the press has had none yet.
                            var htystate = agv_htyRepository.Find(f => f.agv_fromaddress == plc.PLCDownLoc).OrderByDescending(o => o.agv_finishedtime).FirstOrDefault();
                            // With no history the span is TimeSpan.MaxValue, whose TotalMinutes is
                            // far above 5. Otherwise the difference is formatted to text and
                            // parsed back into the same span. For example, a pickup that finished
                            // 3 minutes ago gives 00:03:00, which is 3 minutes, so the machine is
                            // skipped. A finished time later than now gives a negative span, which
                            // is skipped too.
                            TimeSpan timelong = htystate == null ? TimeSpan.MaxValue : TimeSpan.Parse(($"{DateTime.Now - htystate.agv_finishedtime}"));
                            // A press is skipped for five minutes after its last pickup finished,
                            // giving the signals time to change after a move; a press with no
                            // pickup yet is not skipped.
                            if (timelong.TotalMinutes < 5)
                            {
                                continue;
                            }
                            // Only a machine with no open task from its unload position has its
                            // signals read.
                            if (AGVtask == null)
                            {
                                // Both signals are read before the flag is tested, so
                                // GetEquipmentInfo receives them whichever way the test goes.
                                string isSBWork = plc.ReadValue(ConveyorLineInfoDBName.IsNEAutoManual.ToString(), plc.PLCDescroption).ToString();
                                string batchNo = plc.ReadValue(ConveyorLineInfoDBName.DownScanningBarCodeInside.ToString(), plc.PLCDescroption).ToString();
                                GetEquipmentInfo(plc.PLCDownLoc, isSBWork, batchNo, "", "");
                                // bool.Parse throws for any text other than True/False, ignoring
                                // case, and that exception ends the pass for all remaining
                                // machines.
                                if (bool.Parse(isSBWork))
                                {
                                    // MES must confirm unloading of this batch. Any Code other
                                    // than 0 means no task, and the MaterialType it returns
                                    // becomes the task's material id.
                                    var str = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, batchNo);
                                    if (str.Code == 0)
                                    {
                                        // Routes from the unload position are tried in the order
                                        // they are returned, and the first one that qualifies gets
                                        // the task.
                                        foreach (var route in routingRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList())
                                        {
                                            // This is the AGV signal at the route end; "2" rules
                                            // that end out, and any other value lets it be
                                            // considered.
                                            string state = AGV.ReadValue(ConveyorLineInfoDBName.CacheOutMandrillReq.ToString(), route.route_end).ToString();
                                            GetEquipmentInfo(plc.PLCDownLoc, isSBWork, batchNo, "", state);
                                            if (state != "2")
                                            {
                                                // The route end's location is matched by upper_code
                                                // only. If none matches, the next line throws and
                                                // the catch ends the pass.
                                                var fromloc = locRepository.FindFirst(v => v.upper_code == route.route_end);
                                                // A task is made only when the route-end location
                                                // shows 库存有货.
                                                if (fromloc.location_state == LocationStateEnum.库存有货.ToString()) 
                                                {
                                                    // The material barcode is the literal "daiding", as
                                                    // in the store task of the feed pass, and the task
                                                    // starts in Create.
                                                    dt_agvtask add = new dt_agvtask
                                                    {

                                                        agv_materbarcode = "daiding",
                                                        agv_barcode = "",
                                                        agv_code = "负极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = route.route_began,
                                                        agv_grade = 1,
                                                        agv_materielid = str.MaterialType,
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                        agv_taskstate = TaskState.Create.ToString(),
                                                        agv_tasktype = TaskType.TaskType_Outbound.ToString(),
                                                        agv_toaddress = route.route_end,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1,

                                                    };
                                                    // The route-end location is locked before the task
                                                    // is written, so a later pass no longer sees it as
                                                    // 库存有货 and will not choose it again.
                                                    fromloc.location_state = LocationStateEnum.库存锁定.ToString();
                                                    locRepository.Update(fromloc, true);
                                                    agvRepository.Add(add, true);
                                                    WriteLog.Info($"F_GYSB_DownTask").Write($"F_GYSB_DownTask" + add.agv_tasknum + System.DateTime.Now.ToString(), "F_GYSB_DownTask");
                                                    // Stops after the first qualifying route, and the
                                                    // loop over machines goes on with the next one.
                                                    break;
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

                    // An exception ends the pass for all remaining machines, and only its message
                    // and a timestamp are logged.
                    WriteLog.Info($"F_GYSB_DownTask").Write($"F_GYSB_DownTask" + ex.Message + System.DateTime.Now.ToString(), "F_GYSB_DownTask");
                }
                finally
                {
                    // Clearing the guard in finally lets the next call run even after a failure.
                    Interlocked.Exchange(ref _readFGYDOWNSignalso, 0);
                }
            }
        }
    }
}
