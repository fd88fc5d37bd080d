/*
 * Three timer-driven jobs turn PLC signals into AGV transport tasks for the positive-electrode
 * cleaning machine and the three coaters. Each run takes its own Interlocked flag, so an
 * overlapping timer tick of the same job returns at once. It then builds a fresh VOLContext with
 * repositories that share it, reads device signals through WCSService.Clients and, for unloading,
 * asks MES through EquipUnloading what the device is unloading. A task is written only when the
 * target location row is in the 可用 state, and that row is switched to 非可用 together with the task.
 * Both the open-task lookup and the location state keep a device from getting a second task while
 * one is outstanding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quartz;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using TORVOBEX.WCSClient;
using DORDEBEX_Services;
using DORDEBEX_Services.Services;
using DORDEBEX_Entity.DomainModels;
using System.Linq.Expressions;
using DORDEBEX_Core.Utilities;
using System.Dynamic;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.Jobs
{
    /// <summary>
    /// 设备运行接口
    /// </summary>
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {
        /// <summary>
        /// 清洗设备下料
        /// </summary>
        public static void Z_QXSB_DownTask()
        {
            //加锁，解决定时任务上个任务没执行完，下个任务就开始执行的问题
                if (Interlocked.Exchange(ref _readZQXDownSignalso, 1) == 0)
                {
                // Any exception from the PLC reads, bool.Parse or the repositories ends this run
                // without a log entry here; the finally still resets the flag, so the next tick
                // can run again.
                try

                {
                    // There is one context per run, and every repository below is built on it, so
                    // the location update and the task insert go through the same context.
                    VOLContext _dbContext = new VOLContext();
                    Idt_task_numberRepository _dt_Task_NumberRepository = new dt_task_numberRepository(_dbContext);
                    dt_task_numberService _dt_task_number = new dt_task_numberService(_dt_Task_NumberRepository);


                    // These repositories supply the route lookup, the destination location row,
                    // the stock check and the task table used below.
                    Ibase_ware_locationRepository _base_ware_locationRepository = new base_ware_locationRepository(_dbContext);
                    Ibase_routing_tableRepository _base_routing_tableRepository = new base_routing_tableRepository(_dbContext);
                    Ibill_pda_groupdiskRepository _bill_pda_groupdiskRepository = new bill_pda_groupdiskRepository(_dbContext);
                    Idt_agvtaskRepository _dt_agv_task = new dt_agvtaskRepository(_dbContext);
                    Ibill_group_stockRepository _bill_group_stockRepository = new bill_group_stockRepository(_dbContext);
                    // Device names are looked up in WCSService.Clients by PLCName; the list holds
                    // one entry.
                    List<string> list = new List<string>();
                    list.Add("正极清洗机");
                    // The AGV client, not the device's own PLC, is what reads the LocationState of
                    // route end points.
                    PLCClient client = WCSService.Clients.Find(v=>v.PLCName=="正极1号AGV");
                    foreach (var item in list)
                    {
                        // Each name is resolved to its PLC client; PLCDownLoc is the unload point
                        // used as the task source.
                        var plc = WCSService.Clients.Find(v => v.PLCName == item);
                        // A device whose PLCDownLoc is already the source of any agv task row is
                        // skipped. Tasks created below use route.route_began, which equals
                        // PLCDownLoc by the route filter, so this check blocks repeats for as long
                        // as that row exists.
                        if (_dt_agv_task.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc) == null)   //查询当前设备没任务
                        {
                            // Both values are read from the device's own PLC under its
                            // PLCDescroption and turned into strings; they are passed to
                            // GetEquipmentInfo before any decision is made.
                            var Task_CompleteSignal = plc.ReadValue(ConveyorLineInfoDBName.Task_CompleteSignal.ToString(), plc.PLCDescroption).ToString();
                            var WorkMode = plc.ReadValue(ConveyorLineInfoDBName.WorkMode.ToString(), plc.PLCDescroption).ToString();
                            GetEquipmentInfo(plc.PLCDownLoc, Task_CompleteSignal, WorkMode, "", "");

                            // bool.Parse accepts only "True" or "False" in any case; any other
                            // reading throws and ends the run through the catch.
                            if (bool.Parse(Task_CompleteSignal))
                            {

                                // MES is asked only once the completion signal is true. Code 0
                                // means success, and the reply's MaterialType becomes the task's
                                // agv_materielid.
                                var material = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, WorkMode);
                                if (material.Code == 0)
                                {
                                    // A task is only planned when some bill_group_stock row has
                                    // the same MaterialType; otherwise a log entry is written and
                                    // no task is created.
                                    if (_bill_group_stockRepository.FindFirst(v => v.MaterialType == material.MaterialType) == null)
                                    {
                                        WriteLog.Info("Z_QXSB_DownTask").Write($"{item }" + "下料异常，查询到" + material.BarCode + "库存信息", "Z_QXSB_DownTask");
                                    }
                                    else
                                    {

                                        // Routes leaving the unload point are tried in the order
                                        // the repository returns them, and the first usable one
                                        // wins.
                                        foreach (var route in _base_routing_tableRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList())
                                        {
                                            //判断下一步工位允不允许进入
                                            string Go = client.ReadValue(ConveyorLineInfoDBName.LocationState.ToString(), route.route_end).ToString();
                                            // For example, if the AGV PLC reports "2" for
                                            // route_end, that route is skipped; "0", "1" or any
                                            // other text lets it go on to the location check.
                                            GetEquipmentInfo(plc.PLCDownLoc, Task_CompleteSignal, WorkMode, "", Go);
                                            // Only the exact text "2" blocks the route here.
                                            if (Go != "2")
                                            {
                                                //判断下一步地址是否可用
                                                var fromaddress = _base_ware_locationRepository.FindFirst(v => v.upper_code == route.route_end);
                                                // The location row is matched by upper_code against
                                                // the route end, and its state string must equal the
                                                // name of LocationStateEnum.可用.
                                                if (fromaddress.location_state == LocationStateEnum.可用.ToString())
                                                {
                                                    //创建任务
                                                    dt_agvtask tasks = new dt_agvtask
                                                    {
                                                        agv_materbarcode = "daiding",
                                                        agv_barcode = "",
                                                        agv_code = "正极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = route.route_began,
                                                        agv_grade = 1,
                                                        agv_materielid = material.MaterialType,
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + _dt_task_number.GetTaskNumber(_dt_Task_NumberRepository, 1),
                                                        agv_taskstate = TaskStatusEnum.Create.ToString(),
                                                        agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = route.route_end,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1,
                                                    };
                                                    // Marking the destination 非可用 stops later runs that
                                                    // test for 可用 from sending a second AGV there while
                                                    // this task is outstanding.
                                                    fromaddress.location_state = LocationStateEnum.非可用.ToString();
                                                    _base_ware_locationRepository.Update(fromaddress);
                                                    // The task row is added after the location update,
                                                    // through the same shared context.
                                                    _dt_agv_task.Add(tasks);
                                                    WriteLog.Info("Z_QXSB_DownTask").Write($"Z_QXSB_DownTask" + tasks.agv_tasknum + DateTime.Now.ToString(), "Z_QXSB_DownTask");
                                                    // This break leaves only the route loop, so each
                                                    // device gets at most one task per run; the outer
                                                    // loop would go on to the next device name.
                                                    break;

                                                }
                                            }

                                        }

                                    }

                                }
                                else
                                {
                                    // When Code is non-zero, the MES message is logged and the
                                    // device is left for the next tick.
                                    WriteLog.Info("Z_QXSB_DownTask").Write("调用MES接口EquipUnloading失败" + material.Message, "Z_QXSB_DownTask");
                                }

                            }

                        }


                    }

                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // 释放锁
                    Interlocked.Exchange(ref _readZQXDownSignalso, 0);
                }
            }
        }




        /// <summary>
        /// 清洗设备上料
        /// </summary>
        public static void Z_QXSB_UpTask()
        {
            //加锁，解决定时任务上个任务没执行完，下个任务就开始执行的问题
            if (Interlocked.Exchange(ref _readZQXUPSignalso, 1) == 0)
            {
                // This job runs under its own flag, so it can overlap the unload job for the same
                // machine.
                try
                {
                    // All repositories of this run share this one context.
                    VOLContext _dbContext = new VOLContext();
                    WebResponseContent voku = new WebResponseContent();
                    Idt_task_numberRepository _dt_Task_NumberRepository = new dt_task_numberRepository(_dbContext);
                    dt_task_numberService dt_task_number = new dt_task_numberService(_dt_Task_NumberRepository);
                    Ibase_ware_locationRepository _base_ware_locationRepository = new base_ware_locationRepository(_dbContext);
                    Ibase_routing_tableRepository _base_routing_tableRepository = new base_routing_tableRepository(_dbContext);
                    Ibill_pda_groupdiskRepository _bill_pda_groupdiskRepository = new bill_pda_groupdiskRepository(_dbContext);
                    Idt_agvtaskRepository _dt_agv_task = new dt_agvtaskRepository(_dbContext);

                    Ibill_group_stockRepository _bill_group_stockRepository = new bill_group_stockRepository(_dbContext);
                    // Only list is iterated; each name is resolved through WCSService.Clients.
                    List<string> list = new List<string>();
                    list.Add("正极清洗机");
                    List<string> list1 = new List<string>();

                    list1.Add("ZJSL-QXHCJ001");
                    list1.Add("ZJSL-QXHCJ002");
                    // The AGV client reads the LocationState of the staging point and of
                    // ZJXL-JJK001, and also the JKGRequst flag.
                    PLCClient client = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");
                    foreach (string QXSB in list)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == QXSB);

                        // When no client has that name, the device is skipped.
                        if (plc != null)
                        {
                            // Requttosto is compared as text. Only the exact string "False" stops
                            // here, after the value is reported; any other value, such as "True",
                            // continues.
                            var Requttosto = plc.ReadValue(ConveyorLineInfoDBName.Requttosto.ToString(), plc.PLCDescroption).ToString();
                            if (Requttosto == "False")
                            {
                                GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + Requttosto, "", "");//指令交互
                            }
                            else
                            {
                                // The completion signal decides both where a new supply task goes
                                // and whether a stored tray is brought from staging.
                                var Task_CompleteSignal = plc.ReadValue(ConveyorLineInfoDBName.Task_CompleteSignal.ToString(), plc.PLCDescroption).ToString();  // 完成信号
                                var material = plc.ReadValue(ConveyorLineInfoDBName.MaterialType.ToString(), plc.PLCDescroption).ToString();
                                if (material == null)
                                {
                                    GetEquipmentInfo(plc.PLCDescroption, "", material, "", "");//指令交互

                                }
                                else
                                {
                                    // Material type and batch come from the device PLC, and both
                                    // are passed to MES with the outbound demand.
                                    var batch = plc.ReadValue(ConveyorLineInfoDBName.Batch.ToString(), plc.PLCDescroption).ToString();
                                    //保证同一个PLC交互同一时刻只能干一件任务，当找不到任务的时候才能进行下一步
                                    if (_dt_agv_task.FindFirst(f => f.agv_toaddress == plc.PLCDescroption || f.agv_fromaddress == plc.PLCDescroption) == null)
                                    {
                                        // The route ending at the device gives the staging point
                                        // (route_began) in front of it; fromaddress is the staging
                                        // location matched by either upper or down code.
                                        var route = _base_routing_tableRepository.FindFirst(f => f.route_end == plc.PLCDescroption);
                                        var fromaddress = _base_ware_locationRepository.FindFirst(f => f.upper_code == route.route_began || f.down_code == route.route_began);
                                        // OutMode is the AGV-side LocationState of the staging
                                        // point, and "1" is required before a supply task from
                                        // ZJXL-JJK001 is planned.
                                        string OutMode = client.ReadValue(ConveyorLineInfoDBName.LocationState.ToString(), route.route_began).ToString();
                                        GetEquipmentInfo(plc.PLCDescroption, Task_CompleteSignal, material, batch, OutMode);//指令交互

                                        // requestJJK wraps the JKGRequst check and the JJK task
                                        // creation, so code locking on the same object cannot plan
                                        // a JJK run in between.
                                        lock (requestJJK)
                                        {
                                            // When JKGRequst at ZJXL-JJK001 reads true, continue
                                            // moves to the next device and also skips the storage
                                            // branch below.
                                            if (bool.Parse(client.ReadValue(ConveyorLineInfoDBName.JKGRequst.ToString(), "ZJXL-JJK001").ToString()))   //请求不上料
                                            {
                                                // The continue inside the lock releases requestJJK
                                                // before the next iteration begins.
                                                continue;
                                            }
                                            else
                                            {
                                                //优先判断集控区有没有任务在前往涂布（如果3台设备同时发出请求，就会导致都由+JJK）当先前没有任务才执行集控对接，当先前有任务都先生成任务，对接下一台设备                                   
                                                if (OutMode == "1")
                                                {
                                                    // The staging location must itself be 可用 before a
                                                    // supply run is planned.
                                                    if (fromaddress.location_state == LocationStateEnum.可用.ToString())
                                                    {

                                                        // Only one supply run is allowed at a time. Any open
                                                        // task heading to a JJK address from a ZJ address,
                                                        // or coming from "nou" to a ZJ address containing
                                                        // HCJ, blocks a new one.
                                                        if (_dt_agv_task.FindFirst(f => (f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("ZJ")) || (f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("ZJ"))) == null)
                                                        {
                                                            // JJK is the location row for the ZJXL-JJK001 point;
                                                            // both its stored state and the AGV-side mode "1"
                                                            // must allow the pickup.
                                                            var JJK = _base_ware_locationRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001 ");
                                                            string JJkMode = client.ReadValue(ConveyorLineInfoDBName.LocationState.ToString(), "ZJXL-JJK001").ToString();
                                                            if (JJK.location_state == LocationStateEnum.可用.ToString() && JJkMode == "1")
                                                            {
                                                                //创建任务
                                                                dt_agvtask tasks = new dt_agvtask
                                                                {
                                                                    agv_materbarcode = "daiding",
                                                                    agv_barcode = "",
                                                                    agv_code = "正极1号AGV",
                                                                    agv_createtime = DateTime.Now,
                                                                    agv_fromaddress = "nou",
                                                                    agv_grade = 1,
                                                                    agv_materielid = material,
                                                                    agv_qty = 1,
                                                                    agv_tasknum = "KH-" + dt_task_number.GetTaskNumber(_dt_Task_NumberRepository, 1),
                                                                    agv_taskstate = TaskStatusEnum.WaitStockOut.ToString(),
                                                                    agv_tasktype = "TaskType_Outbound",
                                                                    agv_userid = "WCS",
                                                                    agv_worktype = 1,
                                                                };

                                                                //完成信号为真时直接送至设备
                                                                if (bool.Parse(Task_CompleteSignal))
                                                                {
                                                                    // For example, a signal of "True" sends the AGV
                                                                    // straight to PLCDescroption, while "False" sends it
                                                                    // to route_began to wait in staging.
                                                                    tasks.agv_toaddress = plc.PLCDescroption;
                                                                }
                                                                else
                                                                {
                                                                    // This is the staging target. If the chosen address
                                                                    // contains HCJ, the staging location is also locked
                                                                    // below.
                                                                    tasks.agv_toaddress = route.route_began; ;
                                                                }
                                                                //调用MES接口出库需求
                                                                var outneed = MESAPIInvoke.OutNeedStosk(tasks.agv_tasknum, null, 1, material, batch, plc.PLCDescroption);
                                                                // The task number goes to MES before the task is
                                                                // saved. A null reply drops the task, so no row or
                                                                // location change is written and the loop moves to
                                                                // the next device.
                                                                if (outneed == null)
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    // The pickup point is locked first. With an HCJ
                                                                    // target the staging location is locked too, so the
                                                                    // storage branch and later runs do not use it.
                                                                    JJK.location_state = LocationStateEnum.非可用.ToString();
                                                                    _base_ware_locationRepository.Update(JJK);
                                                                    if (tasks.agv_toaddress.Contains("HCJ"))   //干燥上料区需要锁住干燥区结尾点位
                                                                    {
                                                                        fromaddress.location_state = LocationStateEnum.非可用.ToString();
                                                                        _base_ware_locationRepository.Update(fromaddress);
                                                                    }

                                                                    // The task is saved with state WaitStockOut and
                                                                    // source "nou", unlike the Create tasks elsewhere in
                                                                    // these jobs.
                                                                    _dt_agv_task.Add(tasks);
                                                                    WriteLog.Info("Z_QXSB_UpTask").Write($"Z_QXSB_UpTask" + tasks.agv_tasknum + DateTime.Now.ToString(), "Z_QXSB_UpTask");

                                                                    // This break sits outside any inner loop, so it ends
                                                                    // the device loop and the storage branch is not
                                                                    // reached in this run.
                                                                    break;
                                                                }

                                                            }
                                                        }

                                                    }
                                                }

                                            }
                                        }
                                        //送入仓存
                                        if (bool.Parse(Task_CompleteSignal))
                                        {
                                            // The newest stock row by created_time at the staging
                                            // location is taken; with none, nothing is sent.
                                            var bill_Group_Stock = _bill_group_stockRepository.Find(f => f.location_id == fromaddress.id).OrderByDescending(o => o.created_time).FirstOrDefault();

                                            // The staging location must be in the state named by
                                            // LocationStateEnum's default member, and the newest
                                            // stock row's MaterialType must equal the PLC's
                                            // material string.
                                            if (fromaddress.location_state == default(LocationStateEnum).ToString() && bill_Group_Stock?.MaterialType == material)
                                            {
                                                //创建任务
                                                dt_agvtask tasks = new dt_agvtask
                                                {
                                                    agv_materbarcode = bill_Group_Stock.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "正极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = material,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + dt_task_number.GetTaskNumber(_dt_Task_NumberRepository, 1),                                                       
                                                    agv_taskstate = TaskStatusEnum.Create.ToString(),
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = plc.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1,

                                                };

                                                // The task carries the stock row's barcode and moves
                                                // it from staging to the device with state Create.
                                                _dt_agv_task.Add(tasks);
                                                WriteLog.Info("Z_QXSB_UpTask").Write($"Z_QXSB_UpTask" + tasks.agv_tasknum + DateTime.Now.ToString(), "Z_QXSB_UpTask");

                                                // Locking the staging location keeps later runs from
                                                // planning a second tray from it.
                                                fromaddress.location_state = LocationStateEnum.非可用.ToString();
                                                _base_ware_locationRepository.Update(fromaddress);

                                                // This break ends the device loop after one task.
                                                break;


                                            }
                                        }
                                    }


                                }
                            }


                        }

                    }
                }
                catch
                {
                    // Exceptions are rethrown to the caller, and the finally resets the flag
                    // first.
                    throw;
                }
                finally
                {
                    // 释放锁
                    Interlocked.Exchange(ref _readZQXUPSignalso, 0);
                }
            }

        }


        /// <summary>
        /// 涂布设备下料
        /// </summary>
        public static void Z_TBSB_DownTask()
        {
            //加锁，解决定时任务上个任务没执行完，下个任务就开始执行的问题  
            if (Interlocked.Exchange(ref _readSignalso, 1) == 0)
            {
                WebResponseContent content = new WebResponseContent();
                try

                {
                    // There is a fresh context per run, shared by every repository of this run.
                    VOLContext _dbContext = new VOLContext();
                    Idt_task_numberRepository _dt_Task_NumberRepository = new dt_task_numberRepository(_dbContext);
                    dt_task_numberService _dt_task_number = new dt_task_numberService(_dt_Task_NumberRepository);


                    Ibase_ware_locationRepository _base_ware_locationRepository = new base_ware_locationRepository(_dbContext);
                    Ibase_routing_tableRepository _base_routing_tableRepository = new base_routing_tableRepository(_dbContext);
                    Ibill_pda_groupdiskRepository _bill_pda_groupdiskRepository = new bill_pda_groupdiskRepository(_dbContext);
                    Idt_agvtaskRepository _dt_agv_task = new dt_agvtaskRepository(_dbContext);

                    Ibill_group_stockRepository _bill_group_stockRepository = new bill_group_stockRepository(_dbContext);
                    // The three coaters are checked in this order, and each gets at most one task
                    // per run.
                    List<string> list = new List<string>()
                    { "正极1号涂布机","正极2号涂布机","正极3号涂布机"};
                    IequipmentRepository _equipmentRepository = new equipmentRepository(_dbContext);  //需要确认料仓库区的设备
                    // The AGV client reads the LocationState of each route end.
                    PLCClient client = WCSService.Clients.Find(v=>v.PLCName=="正极1号AGV");
                    foreach (var item in list)
                    {
                        // A name with no matching client is skipped.
                        var plc = WCSService.Clients.Find(v => v.PLCName == item);
                        if (plc != null)
                        {
                            // This is the same guard as for the cleaning machine: any task already
                            // leaving PLCDownLoc blocks a new one.
                            if (_dt_agv_task.FindFirst(f => f.agv_fromaddress == plc.PLCDownLoc) == null)   //查询当前设备没任务
                            {
                                // Coaters report completion in work_complete rather than in
                                // Task_CompleteSignal.
                                var work_complete = plc.ReadValue(ConveyorLineInfoDBName.work_complete.ToString(), plc.PLCDescroption).ToString();
                                var WorkMode = plc.ReadValue(ConveyorLineInfoDBName.WorkMode.ToString(), plc.PLCDescroption).ToString();
                                GetEquipmentInfo(plc.PLCDownLoc, work_complete, WorkMode, "", "");

                                // A non-boolean reading throws; the catch logs ex.Message, and any
                                // coaters not yet checked wait for the next tick.
                                if (bool.Parse(work_complete))
                                {

                                   
                                    // No stock check follows the MES reply, unlike the
                                    // cleaning-machine unload; Code 0 alone allows routing.
                                    var material = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, WorkMode);
                                    if (material.Code == 0)
                                    {

                                        foreach (var route in _base_routing_tableRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList())
                                        {
                                            //判断下一步工位允不允许进入
                                            string Go = client.ReadValue(ConveyorLineInfoDBName.LocationState.ToString(), route.route_end).ToString();
                                            // The report text carries the route end and its state;
                                            // for example, a state of 2 is reported as the route
                                            // end followed by 的货位状态是2.
                                            GetEquipmentInfo(plc.PLCDownLoc, work_complete, WorkMode, "", route.route_end + "的货位状态是" + Go);
                                            // Only "2" blocks the route; any other value goes on
                                            // to the location check.
                                            if (Go != "2")
                                            {
                                                //判断下一步地址是否可用
                                                var fromaddress = _base_ware_locationRepository.FindFirst(v => v.upper_code == route.route_end);
                                                // The destination location, found by upper_code,
                                                // must be 可用.
                                                if (fromaddress.location_state == LocationStateEnum.可用.ToString())
                                                {
                                                    //创建任务
                                                    dt_agvtask tasks = new dt_agvtask
                                                    {
                                                        agv_materbarcode = "daiding",
                                                        agv_barcode = "",
                                                        agv_code = "正极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = route.route_began,
                                                        agv_grade = 1,
                                                        agv_materielid =material.MaterialType,
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + _dt_task_number.GetTaskNumber(_dt_Task_NumberRepository, 1),
                                                        agv_taskstate = TaskStatusEnum.Create.ToString(),
                                                        agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = route.route_end,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1,
                                                    };
                                                    // The destination is locked before the task row is
                                                    // added, in the same order as in the
                                                    // cleaning-machine flow.
                                                    fromaddress.location_state = LocationStateEnum.非可用.ToString();
                                                    _base_ware_locationRepository.Update(fromaddress);
                                                    _dt_agv_task.Add(tasks);
                                                    WriteLog.Info("Z_TBSB_DownTask").Write($"Z_TBSB_DownTask" + tasks.agv_tasknum + DateTime.Now.ToString(), "Z_TBSB_DownTask");
                                                    // This break leaves only the route loop, and the
                                                    // next coater is then checked.
                                                    break;

                                                }
                                            }



                                        }



                                    }
                                    else
                                    {
                                        // The failure is logged under the F_TBSB_DownTask name,
                                        // and this coater waits for the next tick.
                                        WriteLog.Info("F_TBSB_DownTask").Write("调用MES接口EquipUnloading失败" + material.Message, "F_TBSB_DownTask");
                                    }

                                }

                            }

                        }


                    }

                }
                catch (Exception ex)
                {
                    // Unlike the cleaning-machine unload job, this catch logs the exception
                    // message with the time.
                    WriteLog.Info("Z_TBSB_DownTask").Write($"Z_TBSB_DownTask" + ex.Message + DateTime.Now.ToString(), "Z_TBSB_DownTask");
                }
                finally
                {
                    // 释放锁
                    Interlocked.Exchange(ref _readSignalso, 0);
                }
            }

        }


    }
}
