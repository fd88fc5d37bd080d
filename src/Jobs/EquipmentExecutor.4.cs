/*
 * Polls equipment PLCs through WCSService.Clients and turns their unload and load requests into
 * dt_agvtask rows for one AGV, reserving warehouse locations as it goes. Each of the three static
 * methods has its own Interlocked flag and builds a fresh VOLContext per call, which every
 * repository it creates shares. The two down-task methods do the following in order: read a
 * request flag and material from the equipment, confirm with MESAPIInvoke.EquipUnloading, then
 * take the first route whose end does not read "2" on the AGV PLC and whose location is in the
 * Null state. The up-task method first tries a JJK supply task under the requestFJJK lock, then a
 * direct task from the in-stock buffer location in front of the equipment.
 */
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
        /// Creates at most one outbound AGV task per call for each listed equipment PLC, carrying
        /// its unloaded material from PLCDownLoc to a free route end. Exceptions are logged and
        /// swallowed here, so the caller never sees them from this method.
        /// </summary>
        public static void F_QXSB_DownTask()
        {

            // Interlocked.Exchange sets the flag to 1 and returns its old value. Only a caller
            // that saw 0 runs the body, so a call that overlaps a running one returns at once and
            // does nothing. The finally block puts the flag back to 0.
            if (Interlocked.Exchange(ref _readFQXDOWNSignalso, 1) == 0)
            {

                try
                {
                    // A new context per call; every repository below is built on this same
                    // instance, so their queries and updates go through one context.
                    VOLContext db = new VOLContext();
                    WebResponseContent web = new WebResponseContent();
                    Idt_task_numberRepository _dttasknumberRepository = new dt_task_numberRepository(db);
                    dt_task_numberService dtsntaskservice = new dt_task_numberService(_dttasknumberRepository);
                    Ibase_ware_locationRepository wareLocationOther = new base_ware_locationRepository(db);
                    Ibase_routing_tableRepository _baseRoutingtableRepository = new base_routing_tableRepository(db);
                    var _billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(db);
                    Idt_agvtaskRepository _dtAgvtaskRepository = new dt_agvtaskRepository(db);
                    Ibill_group_stockRepository _IBillGroupStockRepository = new bill_group_stockRepository(db);
                    var _equipmentRepository = new equipmentRepository(db);
                    List<string> onlinePLCList = new List<string>();
                    // Each name here is matched against PLCName in WCSService.Clients and polled
                    // in list order; adding a name adds a polled device.
                    onlinePLCList.Add("负极清洗机");

                    // The AGV's own PLC client, looked up by the same name that is written into
                    // agv_code. Its huowei reading for each route end decides which destinations
                    // are skipped.
                    PLCClient inPLC = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");

                    foreach (var item in onlinePLCList)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == item);
                        // Any existing task row whose from-address is this equipment's down
                        // location blocks a new one, whatever its state. This means repeated polls
                        // don't queue a second pickup for the same material.
                        if (_dtAgvtaskRepository.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc) == null)
                        {
                            // Both readings are turned into strings. The request flag is later fed
                            // to bool.Parse, which accepts True or False in any case and throws
                            // FormatException on other text, landing in the catch below.
                            string sb_FQLSBIsRequesting = plc.ReadValue(ConveyorLineInfoDBName.SBzdfscqqq.ToString(), plc.PLCDescroption).ToString();
                            string sb_FQLSBMaterielid = plc.ReadValue(ConveyorLineInfoDBName.sbzdfscwlh.ToString(), plc.PLCDescroption).ToString();
                            // The raw readings go to GetEquipmentInfo before any decision is made,
                            // so they are passed on even when no task follows.
                            GetEquipmentInfo(plc.PLCDownLoc, sb_FQLSBIsRequesting, sb_FQLSBMaterielid,"","");
                            if (bool.Parse(sb_FQLSBIsRequesting))
                            {
                                //调用MES接口
                                var back = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, sb_FQLSBMaterielid);
                                // Code 0 is the only success path. The material recorded on the
                                // task comes from back.MaterialType in this MES reply, not from
                                // the PLC reading.
                                if (back.Code==0)
                                {
                                    // Every route starting at the down location is tried in the
                                    // order Find returns them; the loop stops at the first one
                                    // that yields a task.
                                    var things = _baseRoutingtableRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList();
                                    foreach (var route in things)
                                    {
                                        string routeEnd = inPLC.ReadValue(ConveyorLineInfoDBName.huowei.ToString(), route.route_end).ToString();
                                        GetEquipmentInfo(plc.PLCDownLoc, sb_FQLSBIsRequesting, sb_FQLSBMaterielid, "", routeEnd);
                                        // A huowei reading of exactly "2" skips this route end.
                                        // Any other text, such as "1", leaves the decision to the
                                        // location check below.
                                        if (routeEnd == "2")
                                        {
                                            continue;
                                        }

                                        // The warehouse location is matched by its upper_code
                                        // against the route end; only a location in the Null state
                                        // can receive the load.
                                        var HSWY = wareLocationOther.FindFirst(v => v.upper_code == route.route_end);
                                        if (HSWY.location_state == LocationStateEnum.Null.ToString())
                                        {
                                            // 创建任务
                                            var task = new dt_agvtask
                                            {
                                                agv_materbarcode = "daiding",
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = route.route_began,
                                                agv_grade = 1,
                                                agv_materielid = back.MaterialType,
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + dtsntaskservice.GetTaskNumber(_dttasknumberRepository, 1),
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = route.route_end,
                                                agv_userid = "WCS",
                                                agv_worktype = 1

                                            };
                                            // Marking the destination Outing before adding the
                                            // task means later state checks no longer see it as
                                            // Null, so another task won't pick the same location.
                                            HSWY.location_state = LocationStateEnum.Outing.ToString();

                                            wareLocationOther.Update(HSWY, true);
                                            _dtAgvtaskRepository.Add(task, true);
                                            WriteLog.Info("F_QXSB_DownTask").Write("F_QXSB_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_QXSB_DownTask");
                                            // Leaving the route loop caps this equipment at one
                                            // new task per call.
                                            break;

                                        }
                                    }

                                }
                                else
                                {
                                    // On a non-zero code no route is examined. The next poll
                                    // retries, because no task was added for the down location.
                                    WriteLog.Info("F_QXSB_DownTask").Write("调用MES接口EquipUnloading失败" + back.Message, "F_QXSB_DownTask");

                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    // The message is logged; the finally block still clears the flag.
                    WriteLog.Info("F_QXSB_DownTask").Write("F_QXSB_DownTask" + ex.Message + DateTime.Now.ToString(), "F_QXSB_DownTask");
                    return;
                }
                finally
                {
                    _ = Interlocked.Exchange(ref _readFQXDOWNSignalso, 0);
                }
            }

        }
        /// <summary>
        /// Feeds the listed equipment PLC with material in two stages. First, under requestFJJK, it
        /// may create a WaitStockOut task from "nou" once MESAPIInvoke.OutNeedStosk answers. Then,
        /// if the equipment is requesting, it may create a direct task from the buffer location in
        /// front of it. At most one of the two is created per equipment per call, because either
        /// one exits the equipment loop.
        /// </summary>
        public static void F_QXSB_UpTask()
        {

            // Same guard pattern as the down task but with its own flag, so this method never
            // overlaps itself yet can run alongside the down-task methods.
            if (Interlocked.Exchange(ref _readFQXUPSignalso, 1) == 0)
            {

                try
                {

                    VOLContext db = new VOLContext();

                    Idt_task_numberRepository _dttasknumberRepository = new dt_task_numberRepository(db);
                    dt_task_numberService dtsntaskservice = new dt_task_numberService(_dttasknumberRepository);
                    Ibase_ware_locationRepository wareLocationOther = new base_ware_locationRepository(db);
                    Ibase_routing_tableRepository _baseRoutingtableRepository = new base_routing_tableRepository(db);
                    var _billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(db);
                    Idt_agvtaskRepository _dtAgvtaskRepository = new dt_agvtaskRepository(db);
                    Ibill_group_stockRepository _IBillGroupStockRepository = new bill_group_stockRepository(db);


                    List<string> onlinePLCList = new List<string>();
                    onlinePLCList.Add("负极清洗机");

                    PLCClient outPLC = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                    foreach (var QXSB in onlinePLCList)

                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == QXSB);

                        // A name with no matching client is skipped without any reading or log.
                        if (plc != null)
                        {
                            string sb_FQLSBStorageQue = plc.ReadValue(ConveyorLineInfoDBName.SBkrkq.ToString(), plc.PLCDescroption).ToString();
                            // (false).ToString() is "False", so only that exact text stops the
                            // pass; the reading goes to GetEquipmentInfo and no task logic runs.
                            // Any other text, including "True", goes on to the request checks.
                            if (sb_FQLSBStorageQue == (false).ToString())
                            {
                                GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + sb_FQLSBStorageQue, "", "");

                            }
                            else
                            {

                                // The request flag, material and chute are all read from the same
                                // PLC description address used for the storage check.
                                string sb_FQLSBIsRequesting = plc.ReadValue(ConveyorLineInfoDBName.SBsqrkbz.ToString(), plc.PLCDescroption).ToString();
                                string sb_FQLSBMaterielid = plc.ReadValue(ConveyorLineInfoDBName.SBrkwlh.ToString(), plc.PLCDescroption).ToString();

                                if (sb_FQLSBMaterielid == null)
                                {
                                    GetEquipmentInfo(plc.PLCDescroption, "", sb_FQLSBMaterielid, "", "");
                                }
                                else
                                {

                                    // The chute reading is sent to MES with the supply request and
                                    // also passed to GetEquipmentInfo.
                                    string sb_FQLSBToChute = plc.ReadValue(ConveyorLineInfoDBName.SBrkstr.ToString(), plc.PLCDescroption).ToString();

                                    // Any task to or from the equipment itself blocks both task
                                    // kinds below, so only one delivery per device is in flight at
                                    // a time.
                                    if (_dtAgvtaskRepository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption || f.agv_fromaddress == plc.PLCDescroption) == null)
                                    {

                                        // The route ending at the equipment gives the buffer
                                        // location in front of it. fromaddress is the location
                                        // whose upper_code or down_code equals that route start.
                                        var route = _baseRoutingtableRepository.FindFirst(f => f.route_end == plc.PLCDescroption);
                                        var fromaddress = wareLocationOther.FindFirst(f => f.upper_code == route.route_began || f.down_code == route.route_began);

                                        // The AGV PLC's huowei reading at the route start. Only
                                        // "1" opens the JJK branch below; the direct task further
                                        // down does not depend on it.
                                        string routeEnd = outPLC.ReadValue(ConveyorLineInfoDBName.huowei.ToString(), route.route_began).ToString();
                                        GetEquipmentInfo(plc.PLCDescroption, sb_FQLSBIsRequesting, sb_FQLSBMaterielid, sb_FQLSBToChute, routeEnd);
                                        // The existence check and the task insert inside this lock
                                        // form one step for all code that locks requestFJJK. Two
                                        // callers therefore can't both see no JJK task and both
                                        // add one.
                                        lock (requestFJJK)
                                        {
                                            if (routeEnd == "1")
                                            {

                                                // The JJK supply task is only considered while the
                                                // buffer location is in the Null state.
                                                if (fromaddress.location_state == LocationStateEnum.Null.ToString())
                                                {

                                                    // && binds tighter than ||, so a task blocks this
                                                    // branch in two cases: its to-address contains JJK
                                                    // and its from-address contains FJ, or it starts at
                                                    // "nou" and its to-address contains both HCJ and FJ.
                                                    // For example, a task from "nou" whose to-address
                                                    // lacks HCJ does not block it.
                                                    if (_dtAgvtaskRepository.FindFirst(f => f.agv_toaddress.Contains("JJK")&&f.agv_fromaddress.Contains("FJ")||(f.agv_fromaddress=="nou"&&f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("FJ"))) == null)
                                                    {
                                                        // The JJK location is matched by down_code
                                                        // FJXL-JJK001 or upper_code FJSL-JJK001, and its
                                                        // huowei reading is taken at FJXL-JJK001. Both the
                                                        // Null state and a reading of "1" are needed.
                                                        var JJRK = wareLocationOther.FindFirst(f => f.down_code == "FJXL-JJK001" || f.upper_code == "FJSL-JJK001");
                                                        string JJKroutEnd = outPLC.ReadValue(ConveyorLineInfoDBName.huowei.ToString(), "FJXL-JJK001").ToString();
                                                        if (JJRK.location_state == LocationStateEnum.Null.ToString() && JJKroutEnd == "1")
                                                        {
                                                            // 创建任务
                                                            var task = new dt_agvtask
                                                            {
                                                                agv_materbarcode = "daiding",

                                                                agv_barcode = "",
                                                                agv_code = "负极1号AGV",
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = "nou",
                                                                agv_grade = 1,
                                                                agv_materielid = sb_FQLSBMaterielid,
                                                                agv_qty = 1,
                                                                agv_tasknum = "KH-" + dtsntaskservice.GetTaskNumber(_dttasknumberRepository, 1),
                                                                agv_taskstate = "WaitStockOut",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 1

                                                            };
                                                            // When the equipment is requesting, the task goes
                                                            // straight to it; otherwise it goes to the route
                                                            // start, the buffer location in front of it.
                                                            if (bool.Parse(sb_FQLSBIsRequesting))
                                                            {
                                                                task.agv_toaddress = plc.PLCDescroption;


                                                            }
                                                            else
                                                            {
                                                                task.agv_toaddress = route.route_began;
                                                            }



                                                            // MES is called with the new task number, a null
                                                            // second argument, 2, the material, the chute and
                                                            // the equipment address. A null reply moves on to
                                                            // the next equipment name. In that case the task is
                                                            // not saved, no location is reserved, and the
                                                            // direct-task check for this equipment is skipped.
                                                            var det= MESAPIInvoke.OutNeedStosk(task.agv_tasknum,null,2, sb_FQLSBMaterielid, sb_FQLSBToChute,plc.PLCDescroption);
                                                            if (det == null)
                                                            {
                                                                continue;
                                                            }

                                                            // Reserving JJRK as Outing keeps the JJRK Null-state
                                                            // check from passing again on later polls.
                                                            JJRK.location_state = LocationStateEnum.Outing.ToString();

                                                            wareLocationOther.Update(JJRK, true);
                                                            // When the destination contains HCJ, the buffer
                                                            // location is reserved as well, so later state
                                                            // checks see it as Outing rather than Null or
                                                            // InStock.
                                                            if (task.agv_toaddress.Contains("HCJ")) 
                                                            {
                                                                fromaddress.location_state = LocationStateEnum.Outing.ToString();

                                                                wareLocationOther.Update(fromaddress, true);
                                                            }


                                                            _dtAgvtaskRepository.Add(task, true);
                                                            WriteLog.Info("F_QXSB_UpTask").Write("F_QXSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_QXSB_UpTask");
                                                            // break leaves the equipment loop, not just the
                                                            // lock, so the direct-task check below is skipped on
                                                            // this call.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Reached after the lock whenever no JJK task was created,
                                        // whether or not routeEnd was "1".
                                        if (bool.Parse(sb_FQLSBIsRequesting))
                                        {

                                            // This uses the newest stock record for the location,
                                            // null when the location has none.
                                            var _BillGroupStockService = _IBillGroupStockRepository.Find(f => f.location_id == fromaddress.id).OrderByDescending(o => o.created_time).FirstOrDefault();



                                            // All three conditions must hold: the buffer is
                                            // InStock, a stock record exists, and its MaterialType
                                            // equals the PLC's material. A PLC material that
                                            // differs from the newest record's MaterialType
                                            // creates nothing, and the next poll checks again.
                                            if (fromaddress.location_state == LocationStateEnum.InStock.ToString() && _BillGroupStockService != null && _BillGroupStockService.MaterialType == sb_FQLSBMaterielid)
                                            {

                                                // 创建任务
                                                var task = new dt_agvtask
                                                {
                                                    agv_materbarcode = _BillGroupStockService.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = sb_FQLSBMaterielid,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + dtsntaskservice.GetTaskNumber(_dttasknumberRepository, 1),
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = plc.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1

                                                };
                                                // The task carries the barcode of the newest stock
                                                // record. Here the task is added before the buffer
                                                // location is marked Outing, the reverse of the
                                                // order used in the down tasks.
                                                _dtAgvtaskRepository.Add(task, true);
                                                WriteLog.Info("F_QXSB_UpTask").Write("F_QXSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_QXSB_UpTask");
                                                fromaddress.location_state = LocationStateEnum.Outing.ToString();

                                                wareLocationOther.Update(fromaddress, true);

                                                // Ends the equipment loop after one direct task.
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                    // throw; rethrows with the original stack and without logging; the finally
                    // block still clears the flag.
                    throw;
                }
                finally
                {

                    _ = Interlocked.Exchange(ref _readFQXUPSignalso, 0);

                }


            }
        }


        /// <summary>
        /// Same unloading flow as F_QXSB_DownTask, run for the three PLC names listed below. The
        /// differences: a missing client is skipped, the request and material come from SBsfkxwl
        /// and SBlwlh, and exceptions are logged and then rethrown.
        /// </summary>
        public static void F_TBSB_DownTask()
        {

            // Its own flag, so this method never overlaps itself but runs independently of the
            // QXSB methods.
            if (Interlocked.Exchange(ref _readFTBDOWNSignalso, 1) == 0)
            {

                try
                {
                    VOLContext db = new VOLContext();
 
                    Idt_task_numberRepository _dttasknumberRepository = new dt_task_numberRepository(db);
                    dt_task_numberService dtsntaskservice = new dt_task_numberService(_dttasknumberRepository);
                    Ibase_ware_locationRepository wareLocationOther = new base_ware_locationRepository(db);
                    Ibase_routing_tableRepository _baseRoutingtableRepository = new base_routing_tableRepository(db);
                    var _billPdaGroupdiskRepository = new bill_pda_groupdiskRepository(db);
                    Idt_agvtaskRepository _dtAgvtaskRepository = new dt_agvtaskRepository(db);
                    Ibill_group_stockRepository _IBillGroupStockRepository = new bill_group_stockRepository(db);
                    var _equipmentRepository = new equipmentRepository(db);


                    // Names are checked in list order. Each can get its own task in one call,
                    // since the break below only leaves the route loop.
                    List<string> onlinePLCList = new List<string>();
                    onlinePLCList.Add("负极1号涂布机");
                    onlinePLCList.Add("负极2号涂布机");
                    onlinePLCList.Add("负极3号涂布机");




                    PLCClient inPLC = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                    foreach (var item in onlinePLCList)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == item);
                        if (plc != null)
                        {
                            // Same duplicate guard as F_QXSB_DownTask: any task starting at this
                            // PLC's down location blocks a new pickup.
                            if (_dtAgvtaskRepository.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc) == null)
                            {
                                string sb_FQLSBIsRequesting = plc.ReadValue(ConveyorLineInfoDBName.SBsfkxwl.ToString(), plc.PLCDescroption).ToString();
                                string sb_FQLSBMaterielid = plc.ReadValue(ConveyorLineInfoDBName.SBlwlh.ToString(), plc.PLCDescroption).ToString();
                                GetEquipmentInfo(plc.PLCDownLoc, sb_FQLSBIsRequesting, sb_FQLSBMaterielid, "", "");
                                // bool.Parse throws on text other than True or False; the catch
                                // below logs the exception and rethrows it.
                                if (bool.Parse(sb_FQLSBIsRequesting))
                                {
                                    //调用MES接口
                                    var back = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, sb_FQLSBMaterielid);
                                    if (back.Code == 0)
                                    {

                                        var things = _baseRoutingtableRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList();
                                        foreach (var route in things)
                                        {
                                            string routeEnd = inPLC.ReadValue(ConveyorLineInfoDBName.huowei.ToString(), route.route_end).ToString();
                                            // Unlike F_QXSB_DownTask, this passes the route end
                                            // and its reading joined into one text.
                                            GetEquipmentInfo(plc.PLCDownLoc, sb_FQLSBIsRequesting, sb_FQLSBMaterielid, "", route.route_end + "的货位状态是" + routeEnd);
                                            // A reading of "2" skips this route end, as in
                                            // F_QXSB_DownTask.
                                            if (routeEnd == "2")
                                            {
                                                continue;
                                            }
                                            var HSWY = wareLocationOther.FindFirst(v => v.upper_code == route.route_end);
                                            if (HSWY.location_state == LocationStateEnum.Null.ToString())
                                            {
                                                // 创建任务
                                                var task = new dt_agvtask
                                                {
                                                    agv_materbarcode = "daiding",
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = back.MaterialType,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + dtsntaskservice.GetTaskNumber(_dttasknumberRepository, 1),
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = route.route_end,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1

                                                };
                                                // Reserving the location before adding the task
                                                // moves its state off Null, so later Null checks
                                                // don't choose it again while the task is pending.
                                                HSWY.location_state = LocationStateEnum.Outing.ToString();

                                                wareLocationOther.Update(HSWY, true);
                                                _dtAgvtaskRepository.Add(task, true);
                                                WriteLog.Info("F_TBSB_DownTask").Write("F_TBSB_DownTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_TBSB_DownTask");
                                                // Leaves only the route loop; the next PLC name is
                                                // still checked in this call.
                                                break;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed EquipUnloading creates nothing. The next poll
                                        // retries, because no task holds the down location.
                                        WriteLog.Info("F_TBSB_DownTask").Write("调用MES接口EquipUnloading失败" + back.Message, "F_TBSB_DownTask");

                                    }
                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Logs the message, then rethrows so the caller sees the failure; the finally
                    // block still clears the flag.
                    WriteLog.Info("F_TBSB_DownTask").Write("F_TBSB_DownTask" + ex.Message, "F_TBSB_DownTask");
                    throw;
                }
                finally
                {
                    _ = Interlocked.Exchange(ref _readFTBDOWNSignalso, 0);
                }
            }

        }
    }
}
