/*
 * Scheduled jobs that turn PLC signals and PDA records into stock rows and AGV transport tasks for
 * one listed machine line. Each public static method guards itself with its own static flag,
 * swapped by Interlocked.Exchange and cleared in finally, so a call that overlaps a running call
 * of the same method returns at once. Each run builds a fresh VOLContext and binds all of its
 * repositories to it. PLC values are read through the clients in WCSService.Clients, and MES is
 * called through MESAPIInvoke before unload tasks and before store requests are created. Z_CBJtask
 * moves one pending PDA record into stock, Z_FQSB_DownTask plans AGV pickups when the machine asks
 * to unload, and Z_FQSB_UpTask books or delivers a roll when it asks to load.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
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
        /// Handles at most one PDA group-disk record per call. The first record with ishandle 1
        /// becomes a new bill_group_stock row carrying its material type, barcode, status, Remark2
        /// and Remark3. The record is then set to ishandle 0, so the next call moves on to another
        /// one. Status text fields start empty, first_tb starts at 0, and WCS is set as both
        /// creating and updating user.
        /// </summary>
        public static void Z_CBJtask()
        {
            // Exchange writes 1 and returns the previous value, so only a caller that saw 0 runs
            // the body. A call made while another run holds the flag does nothing at all rather
            // than waiting.
            if (Interlocked.Exchange(ref _readCBJSignalso, 1) == 0)
            {
                
                try
                {
                    // Every repository below is built on this same dc, so the stock insert and the
                    // PDA update go through one context.
                    VOLContext dc = new VOLContext();//特殊处理，线程重用会报错
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dc);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dc);
                    Ibase_routing_tableRepository routRepository = new base_routing_tableRepository(dc);
                    Ibill_pda_groupdiskRepository pdaRepository = new bill_pda_groupdiskRepository(dc);
                    Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(dc);
                    Ibill_group_stockRepository stockrep = new bill_group_stockRepository(dc);
                    // No ordering is applied, so when several records wait with ishandle 1 the
                    // query decides which one is taken.
                    var pdadisk = pdaRepository.FindFirst(v => v.ishandle == 1);
                    if (pdadisk != null)
                    {
                        bill_group_stock group_Stock = new bill_group_stock();
                        group_Stock.stock_id= Guid.NewGuid();
                        group_Stock.MaterialType = pdadisk.MaterialType;
                        group_Stock.BarCode = pdadisk.BarCode;
                        group_Stock.MaterialStatus = pdadisk.MaterialStatus;
                        group_Stock.first_tb = 0;
                        group_Stock.TB_Status = "";
                        group_Stock.FQ_Status = "";
                        group_Stock.GY_Status = "";
                        group_Stock.QX_Status = "";
                        group_Stock.created_user = "WCS";
                        group_Stock.created_time = System.DateTime.Now;
                        group_Stock.updated_user = "WCS";//更新人
                        group_Stock.updated_time = System.DateTime.Now;
                        group_Stock.Remark2 = pdadisk.Remark2;//定义的是极卷宽度
                        group_Stock.Remark3 = pdadisk.Remark3;
                        // The stock row is added before the PDA record is cleared. If the add
                        // throws, the catch returns with ishandle still 1, so the same record is
                        // picked up again on the next call.
                        stockrep.Add(group_Stock, true);
                        // Clearing the flag is what keeps the same record from producing a second
                        // stock row on the next call.
                        pdadisk.ishandle = 0;
                        pdaRepository.Update(pdadisk, true);
                    }

                    
                }
                catch (Exception e)
                {

                    // Any exception ends the run without a log entry; the finally still clears the
                    // flag.
                    return;
                }
                finally
                {
                    // The flag is reset in finally so that a failed run does not leave it at 1,
                    // which would make every later call skip its body.
                    Interlocked.Exchange(ref _readCBJSignalso, 0);
                }
            }

        }
        /// <summary>
        /// Turns an unload request from the listed machine into AGV tasks. It first checks that no
        /// open task with an empty to-address and a ZJ source exists. It then reads the unload
        /// request and material status from the machine PLC and gets MES approval through
        /// EquipUnloading. Finally it walks the routes leaving the machine's down location. At the
        /// first destination whose reader is not 1 and whose location is Stored, it creates pickup
        /// and END tasks sized from roll width and the A and B axis counts, and marks that location
        /// Inbound.
        /// </summary>
        public static void Z_FQSB_DownTask()
        {
            // This flag is separate from the other jobs' flags, so the down, up and PDA jobs can
            // run side by side, but none of them overlaps itself.
            if (Interlocked.Exchange(ref _readZFQDownSignalso, 1) == 0)
            {
                try
                {
                    VOLContext dc = new VOLContext();//特殊处理，线程重用会报错
                    WebResponseContent content = new WebResponseContent();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dc);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dc);
                    Ibase_routing_tableRepository routRepository = new base_routing_tableRepository(dc);
                    Ibill_pda_groupdiskRepository pdaRepository = new bill_pda_groupdiskRepository(dc);
                    Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(dc);
                    Ibill_group_stockRepository stockrep = new bill_group_stockRepository(dc);
                    IequipmentRepository eqpRepository = new equipmentRepository(dc);
                    // Machine PLC names to poll; each name is looked up in WCSService.Clients by
                    // PLCName.
                    var listFQSB = new List<string>() { "正机2号分切机5010"};
                    // The AGV PLC client is looked up once per run and is used to read reader
                    // status at route destinations.
                    var AGVPLC = WCSService.Clients.Find(v=>v.PLCName== "正极1号AGV");
                    foreach (var FQSB in listFQSB)
                    {
                        var FQSBPLC = WCSService.Clients.Find(v => v.PLCName == FQSB);
                        // This method creates its tasks with an empty to-address. While any open
                        // task with an empty to-address and a from-address starting with ZJ
                        // exists, nothing is read or planned for this machine.
                        if (agvtaskRepository.FindFirst(f => f.agv_toaddress == "" && f.agv_fromaddress.Substring(0, 2) == "ZJ") == null)
                        {
                            // The unload request text goes to bool.Parse below, and the material
                            // status text is passed on to MES.
                            var FQSBbarcode = FQSBPLC.ReadValue(ConveyorLineInfoDBName.UnloadRequest.ToString(), FQSBPLC.PLCDescroption).ToString();
                            var FQDDMaterialstatus = FQSBPLC.ReadValue(ConveyorLineInfoDBName.UnloadMaterial.ToString(), FQSBPLC.PLCDescroption).ToString();
                            // GetEquipmentInfo receives the raw readings before any decision is
                            // made, and again inside the route loop with the reader state and roll
                            // sizes.
                            GetEquipmentInfo(FQSBPLC.PLCDownLoc, FQSBbarcode, FQDDMaterialstatus);
                            // bool.Parse accepts True or False in any letter case and throws on
                            // other text. False skips the rest of the work for this machine.
                            if (bool.Parse(FQSBbarcode))
                            {
                                // MES must return Code 0 before any task is created. Its
                                // MaterialType fills agv_materielid on every task of the plan;
                                // otherwise the reply's Message is logged.
                                MESback mESback1 = MESAPIInvoke.EquipUnloading(FQSBPLC.PLCDownLoc, FQDDMaterialstatus);
                                if (mESback1.Code == 0)
                                {
                                    // Routes are keyed by their start, which is the machine's down
                                    // location. Each route_end is a candidate destination, tried
                                    // in the order the query returns them.
                                    List<base_routing_table> routes = routRepository.Find(v => v.route_began == FQSBPLC.PLCDownLoc).ToList();
                                    {
                                        foreach (var route in routes)
                                        {
                                            // The reader state is read per destination through the
                                            // AGV PLC, using route_end as the address.
                                            var juanStatus = AGVPLC.ReadValue(ConveyorLineInfoDBName.BarcodeValid.ToString(), route.route_end).ToString();//读取AGV终点处的位置读码器
                                            GetEquipmentInfo(FQSBPLC.PLCDownLoc, FQSBbarcode, FQDDMaterialstatus, "", route.route_end + "的货位状态是" + juanStatus);

                                            // A destination whose reader gives 1 is skipped, so a
                                            // plan only goes to a spot where the reader does not
                                            // report a roll.
                                            if (juanStatus == "1")//大极卷在读码器处
                                                continue;
                                            // The destination location is matched on upper_code.
                                            var locationg = locRepository.FindFirst(v => v.upper_code == route.route_end);//大极卷仓库终点

                                            // Only a Stored location gets a plan; any other state
                                            // moves on to the next route.
                                            if (locationg.location_state == LocationStateEnum.Stored.ToString())
                                            {
                                                float intakewid;
                                                int intakebnum, intakecnum;
                                                // Width and both axis counts are read only once a
                                                // destination qualifies. float.Parse and int.Parse
                                                // throw on non-numeric text, which sends the run to
                                                // the catch and skips the remaining routes.
                                                intakewid = float.Parse(FQSBPLC.ReadValue(ConveyorLineInfoDBName.RollWidth.ToString(), FQSBPLC.PLCDescroption).ToString());
                                                intakebnum = int.Parse(FQSBPLC.ReadValue(ConveyorLineInfoDBName.AAxisRollCount.ToString(), FQSBPLC.PLCDescroption).ToString());
                                                intakecnum = int.Parse(FQSBPLC.ReadValue(ConveyorLineInfoDBName.BAxisRollCount.ToString(), FQSBPLC.PLCDescroption).ToString());
                                                GetEquipmentInfo(FQSBPLC.PLCDownLoc, FQSBbarcode, FQDDMaterialstatus, "宽度：" + intakewid + ",A轴卷数：" + intakebnum + ",B轴卷数：" + intakecnum, route.route_end + "的货位状态是" + juanStatus);


                                                // Convert.ToInt32 rounds the width to the nearest
                                                // integer rather than truncating, so 150.6 gives
                                                // 151. Each axis size is that rounded width times
                                                // its roll count.
                                                int intakeasize = Convert.ToInt32(intakewid) * intakebnum;
                                                int intakebsize = Convert.ToInt32(intakewid) * intakecnum;
                                                // One task number is drawn per plan. Every task in
                                                // the plan shares the KH- prefix and the number, and
                                                // differs only by the :1, :2 or :n,END suffix that
                                                // orders the steps.
                                                var taskNo = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1);

                                                // The branches are tested in this order against the
                                                // 750 limit. Example: width 300, A count 2 and B
                                                // count 1 give 600 + 300 = 900, which is above 750
                                                // with B non-zero. So only a B pickup from the
                                                // machine and an END task at the destination are
                                                // created.
                                                if ((intakeasize + intakebsize) > 750 && intakebsize != 0)//一辆车最大可以接750MM且B辆接卷时车上没有卷
                                                    {
                                                        {
                                                            // Pickup step: it starts at route_began with
                                                            // worktype 1, agv_barcode names the axis, and the
                                                            // to-address is empty.
                                                            dt_agvtask Btask = new dt_agvtask()
                                                            {
                                                                agv_materbarcode = "daiding",
                                                                agv_barcode = "B",
                                                                agv_code = "正极1号AGV",
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = route.route_began,
                                                                agv_grade = 1,
                                                                agv_materielid = mESback1.MaterialType,
                                                                agv_qty = 1,
                                                                agv_tasknum = taskNo + ":1",
                                                                agv_taskstate = "Create",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_toaddress = "",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 1
                                                            };
                                                            agvtaskRepository.Add(Btask, true);
                                                            // Closing step: it starts at route_end with worktype
                                                            // 3 and an empty barcode, and its task number
                                                            // carries END.
                                                            dt_agvtask Endtask = new dt_agvtask()
                                                            {
                                                                agv_materbarcode = "daiding",
                                                                agv_barcode = "",
                                                                agv_code = "正极1号AGV",
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = route.route_end,
                                                                agv_grade = 1,
                                                                agv_materielid = mESback1.MaterialType,
                                                                agv_qty = 1,
                                                                agv_tasknum = taskNo + ":2,END",
                                                                agv_taskstate = "Create",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_toaddress = "",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 3
                                                            };
                                                            agvtaskRepository.Add(Endtask, true);
                                                            // The destination is set Inbound so the Stored check
                                                            // rejects it while this plan is open. The break then
                                                            // stops the route loop after the first plan.
                                                            locationg.location_state = LocationStateEnum.Inbound.ToString();
                                                            locRepository.Update(locationg, true);
                                                            break;
                                                        }
                                                    } 
                                                    else if (intakecnum == 0 && intakeasize != 0 && intakeasize <= 750) //一辆车最大可以接750MM且B接# 卷时车上有卷
                                                    {
                                                        {
                                                            // Reached only when the first test failed. Example:
                                                            // width 200, A count 3 and B count 0 give 600, which
                                                            // is at most 750, so one A pickup and an END task
                                                            // are created.
                                                            dt_agvtask Atask = new dt_agvtask()
                                                            {
                                                                agv_materbarcode = "daiding",
                                                                agv_barcode = "A",
                                                                agv_code = "正极1号AGV",
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = route.route_began,
                                                                agv_grade = 1,
                                                                agv_materielid = mESback1.MaterialType,
                                                                agv_qty = 1,
                                                                agv_tasknum = taskNo + ":1",
                                                                agv_taskstate = "Create",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_toaddress = "",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 1
                                                            };
                                                            agvtaskRepository.Add(Atask, true);
                                                            dt_agvtask Endtask = new dt_agvtask()
                                                            {
                                                                agv_materbarcode = "daiding",
                                                                agv_barcode = "",
                                                                agv_code = "正极1号AGV",
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = route.route_end,
                                                                agv_grade = 1,
                                                                agv_materielid = mESback1.MaterialType,
                                                                agv_qty = 1,
                                                                agv_tasknum = taskNo + ":2,END",
                                                                agv_taskstate = "Create",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_toaddress = "",
                                                                agv_userid = "WCS",
                                                                agv_worktype = 3
                                                            };
                                                            agvtaskRepository.Add(Endtask, true);
                                                            locationg.location_state = LocationStateEnum.Inbound.ToString();
                                                            locRepository.Update(locationg, true);
                                                            break;
                                                        }
                                                    }
                                                    else if (intakeasize + intakebsize > 750)//一辆车最大不可以接750MM，A接卷且三辆车任务未完成
                                                    {
                                                        // Reaching this branch with a total above 750 means
                                                        // the B count is 0 and the A size is above 750.
                                                        // Example: width 300 and A count 3 give 900. No task
                                                        // is made, the destination stays Stored and the
                                                        // route loop stops.
                                                        break;
                                                    }
                                                    else//一辆车最大可以接750MM且A辆接卷且两辆车任务未完成
                                                    {
                                                        // Remaining case: the total is at most 750 with a
                                                        // non-zero B count, or both sizes are 0. Example:
                                                        // width 250, A count 2 and B count 1 give 500 + 250
                                                        // = 750, which is not above the limit. So an A
                                                        // pickup (:1), a B pickup (:2) and an END task
                                                        // (:3,END) are created.
                                                        dt_agvtask Atask = new dt_agvtask()
                                                        {
                                                            agv_materbarcode = "daiding",
                                                            agv_barcode = "A",
                                                            agv_code = "正极1号AGV",
                                                            agv_createtime = DateTime.Now,
                                                            agv_fromaddress = route.route_began,
                                                            agv_grade = 1,
                                                            agv_materielid = mESback1.MaterialType,
                                                            agv_qty = 1,
                                                            agv_tasknum = taskNo + ":1",
                                                            agv_taskstate = "Create",
                                                            agv_tasktype = "TaskType_Outbound",
                                                            agv_toaddress = "",
                                                            agv_userid = "WCS",
                                                            agv_worktype = 1
                                                        };
                                                        agvtaskRepository.Add(Atask, true);
                                                        // Both pickups start at the same route_began; A and
                                                        // B in agv_barcode tell them apart.
                                                        dt_agvtask Btask = new dt_agvtask()
                                                        {
                                                            agv_materbarcode = "daiding",
                                                            agv_barcode = "B",
                                                            agv_code = "正极1号AGV",
                                                            agv_createtime = DateTime.Now,
                                                            agv_fromaddress = route.route_began,
                                                            agv_grade = 1,
                                                            agv_materielid = mESback1.MaterialType,
                                                            agv_qty = 1,
                                                            agv_tasknum = taskNo + ":2",
                                                            agv_taskstate = "Create",
                                                            agv_tasktype = "TaskType_Outbound",
                                                            agv_toaddress = "",
                                                            agv_userid = "WCS",
                                                            agv_worktype = 1
                                                        };
                                                        agvtaskRepository.Add(Btask, true);
                                                        dt_agvtask Endtask = new dt_agvtask()
                                                        {
                                                            agv_materbarcode = "daiding",
                                                            agv_barcode = "",
                                                            agv_code = "正极1号AGV",
                                                            agv_createtime = DateTime.Now,
                                                            agv_fromaddress = route.route_end,
                                                            agv_grade = 1,
                                                            agv_materielid = mESback1.MaterialType,
                                                            agv_qty = 1,
                                                            agv_tasknum = taskNo + ":3,END",
                                                            agv_taskstate = "Create",
                                                            agv_tasktype = "TaskType_Outbound",
                                                            agv_toaddress = "",
                                                            agv_userid = "WCS",
                                                            agv_worktype = 3
                                                        };
                                                        agvtaskRepository.Add(Endtask, true);
                                                        // As in the other branches, the destination becomes
                                                        // Inbound only after all of the plan's tasks are
                                                        // added.
                                                        locationg.location_state = LocationStateEnum.Inbound.ToString();
                                                        locRepository.Update(locationg, true);
                                                        break;
                                                    }
                                            }
                                        }
                                        }
                                    }
                                        else//MES没有工单或返回信息未知
                                        {
                                            // Reached when MES returns a non-zero Code; no task is
                                            // created and the loop moves to the next machine name.
                                            WriteLog.Info("Z_FQSB_DownTask").Write(@"调用MES接口EquipUnloading失败" + mESback1.Message, "Z_FQSB_DownTask");
                                        }
                                }
                            }
                        }
                    return;

                }
                catch (Exception e)
                {

                    // Exceptions from PLC reads, parsing, MES calls or repository calls are logged
                    // with their message and end the run.
                    WriteLog.Info("Z_FQSB_DownTask").Write(@"Z_FQSB_DownTask"+ e.Message, "Z_FQSB_DownTask");
                    return;
                }
                finally
                {
                    // The flag is cleared on every exit path so that the next scheduled call can
                    // run.
                    Interlocked.Exchange(ref _readZFQDownSignalso, 0);
                }
            }

        }
        /// <summary>
        /// Supplies the listed machine with a roll when no AGV task already targets it. With the
        /// machine running, it reads the load request, but only if the last finished delivery is
        /// more than five minutes old. It also reads the batch and process name. It then either
        /// books a roll from the store through MES, or sends the roll in a Free buffer straight to
        /// the machine when its newest stock row matches the batch. The store booking needs a roll
        /// at the route-start reader and a buffer location in Create state.
        /// </summary>
        public static void Z_FQSB_UpTask()
        {
            if (Interlocked.Exchange(ref _readZFQUPSignalso, 1) == 0)
            {
                try
                {
                    VOLContext dc = new VOLContext();//特殊处理，线程重用会报错
                    WebResponseContent content = new WebResponseContent();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dc);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dc);
                    Ibase_routing_tableRepository routRepository = new base_routing_tableRepository(dc);
                    Ibill_pda_groupdiskRepository pdaRepository = new bill_pda_groupdiskRepository(dc);
                    Idt_agvtaskRepository agvtaskRepository = new dt_agvtaskRepository(dc);
                    Ibill_group_stockRepository stockrep = new bill_group_stockRepository(dc);
                    Idt_agvtask_htyRepository agvrep = new dt_agvtask_htyRepository(dc);
                    // Machine PLC names to poll, matched against PLCName in WCSService.Clients.
                    var listFQSB = new List<string>() { "正机2号分切机5010" };
                    var AGVPLC = WCSService.Clients.Find(f => f.PLCName == "正极1号AGV");
                    foreach (var FQSB in listFQSB)
                    {
                        var FQSBPLC = WCSService.Clients.Find(v => v.PLCName == FQSB);
                        if (FQSBPLC != null) {
                            // Any open task whose to-address is the machine's PLCDescroption
                            // blocks a new one, so a machine gets one delivery at a time.
                            dt_agvtask SBtask = agvtaskRepository.FindFirst(f => f.agv_toaddress == FQSBPLC.PLCDescroption);
                            if (SBtask == null)
                            {
                                // MachineStatus is read before anything else, and a stopped
                                // machine gets only a log entry.
                                var FQSBMachineStatus = FQSBPLC.ReadValue(ConveyorLineInfoDBName.MachineStatus.ToString(), FQSBPLC.PLCDescroption).ToString();
                                // The status text is compared with False exactly; any other text
                                // counts as running.
                                if (FQSBMachineStatus == "False")
                                {
                                    GetEquipmentInfo(FQSBPLC.PLCDescroption, "", "启用工单为：" + FQSBMachineStatus);
                                }
                                else
                                {
                                    // The newest history row by finish time is used; a machine
                                    // with no such row yet counts as served long ago.
                                    dt_agvtask_hty dt_Agvtask_Hty = agvrep.Find(f => f.agv_toaddress == FQSBPLC.PLCDescroption && f.agv_operatetype != "ManualDeletion").OrderByDescending(o => o.agv_finishedtime).FirstOrDefault();
                                    var isSBWork = "False";
                                    // Within five minutes of the last finished delivery the load
                                    // request is not read and isSBWork stays False. In that case
                                    // only the store request below can be made, never the direct
                                    // delivery. Example: a task finished 3 minutes ago skips the
                                    // read, while one finished 6 minutes ago does not.
                                    if (dt_Agvtask_Hty == null || (DateTime.Now - Convert.ToDateTime(dt_Agvtask_Hty.agv_finishedtime)).TotalMinutes > 5)
                                    {
                                        // LoadRequest text must parse as a bool at the two
                                        // bool.Parse checks below, or the run ends in the catch.
                                        isSBWork = FQSBPLC.ReadValue(ConveyorLineInfoDBName.LoadRequest.ToString(), FQSBPLC.PLCDescroption).ToString();
                                    }
                                    // The batch becomes agv_materielid on new tasks and is
                                    // compared with the buffer stock's MaterialType.
                                    var batchNo = FQSBPLC.ReadValue(ConveyorLineInfoDBName.BatchNo.ToString(), FQSBPLC.PLCDescroption).ToString();//读取大极卷物料型号
                                    if (batchNo == null)//没有下达大极卷物料型号
                                    {
                                        GetEquipmentInfo(FQSBPLC.PLCDescroption, "", batchNo);
                                    }
                                    else
                                    {
                                        var processName = FQSBPLC.ReadValue(ConveyorLineInfoDBName.ProcessName.ToString(), FQSBPLC.PLCDescroption).ToString();//读取分切机目前工艺名
                                        // The machine's route is the first route ending at its
                                        // PLCDescroption. Its route_began is the pickup point, and
                                        // fromaddress is the location whose upper or down code
                                        // matches that point.
                                        base_routing_table route = routRepository.FindFirst(f => f.route_end == FQSBPLC.PLCDescroption);//分切机的任务路线
                                        base_ware_location fromaddress = locRepository.FindFirst(f => f.upper_code == route.route_began || f.down_code == route.route_began);//去取货位
                                        // The reader at the route start is read through the AGV
                                        // PLC; a value of 1 is treated as a roll being present.
                                        var juanStatus = AGVPLC.ReadValue(ConveyorLineInfoDBName.BarcodeValid.ToString(), route.route_began).ToString();//读取AGV终点处的位置读码器
                                        GetEquipmentInfo(FQSBPLC.PLCDescroption, isSBWork, batchNo, processName, juanStatus);
                                        // requestJJK serialises this block, so the check for an
                                        // open store task and the insert of a new one cannot
                                        // interleave between callers that lock the same object.
                                        lock (requestJJK)
                                        {
                                            if (juanStatus == "1")//大极卷在读码器处
                                            {
                                                // Only a buffer in Create state leads to a store
                                                // request; a Free buffer is handled by the direct
                                                // delivery below instead.
                                                if (fromaddress.location_state == LocationStateEnum.Create.ToString())//任务从哪到哪
                                                {
                                                    // Blocks a second store request while a task from a
                                                    // ZJ address into JJK is open, or a nou-sourced task
                                                    // to an address containing both HCJ and ZJ. The task
                                                    // created below has the from-address nou, so it
                                                    // blocks repeats itself when its to-address matches.
                                                    if (agvtaskRepository.FindFirst(f => (f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("ZJ")) || (f.agv_fromaddress == "nou"&& f.agv_toaddress.Contains("HCJ")&&f.agv_toaddress.Contains("ZJ"))) == null)
                                                    {
                                                        // The store location is matched on fixed codes, and
                                                        // its reader is read at ZJXL-JJK001.
                                                        base_ware_location jjkloc = locRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001");//大极卷仓库终点
                                                                var loc = AGVPLC.ReadValue(ConveyorLineInfoDBName.BarcodeValid.ToString(), "ZJXL-JJK001").ToString();
                                                                // Both the Create state and reader value 1 are
                                                                // required before a request is made.
                                                                if (jjkloc.location_state == LocationStateEnum.Create.ToString()&& loc == "1")
                                                                {
                                                                    // Everything from here runs inside a repository
                                                                    // transaction. The lambda returns a
                                                                    // WebResponseContent: an error when MES gives no
                                                                    // reply, and OK after the inserts.
                                                                    locRepository.DbContextBeginTransaction(() =>
                                                                    {
                                                                        dt_agvtask dt_Agvtask = new dt_agvtask()
                                                                        {
                                                                            agv_materbarcode = "daiding",
                                                                            agv_barcode = "",//WMS告知AGV是否抱卷
                                                                            agv_code = "正极1号AGV",
                                                                            agv_createtime = DateTime.Now,
                                                                            agv_fromaddress = "nou",
                                                                            agv_grade = 1,
                                                                            agv_materielid = batchNo,
                                                                            agv_qty = 1,
                                                                            agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                                            agv_taskstate = "WaitStockOut",
                                                                            agv_tasktype = "TaskType_Outbound",
                                                                            agv_userid = "WCS",
                                                                            agv_worktype = 1
                                                                        };
                                                                        // With a load request the roll is sent straight to
                                                                        // the machine; otherwise it goes to the route start
                                                                        // for later delivery.
                                                                        if (bool.Parse(isSBWork) && SBtask == null) { dt_Agvtask.agv_toaddress = FQSBPLC.PLCDescroption; } else { dt_Agvtask.agv_toaddress = route.route_began; }
                                                                        // MES is asked with the new task number, batch,
                                                                        // process name and machine before any state changes.
                                                                        // A null reply returns the error before the location
                                                                        // updates and the insert.
                                                                        MESback mESback = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, null, 1, batchNo, processName, FQSBPLC.PLCDescroption);
                                                                        if (mESback == null)
                                                                        {
                                                                    
                                                                            return WebResponseContent.Instance.Error("正极大极卷库不通过要料申请");
                                                                        }
                                                                        // The store location is set Inbound only after MES
                                                                        // replies, so the Create check rejects it on later
                                                                        // runs.
                                                                        jjkloc.location_state = LocationStateEnum.Inbound.ToString();
                                                                        locRepository.Update(jjkloc, true);
                                                                        // When the to-address contains HCJ, the buffer is
                                                                        // also set Inbound, which reserves it for the
                                                                        // incoming roll.
                                                                        if (dt_Agvtask.agv_toaddress.Contains("HCJ")) { fromaddress.location_state = LocationStateEnum.Inbound.ToString(); locRepository.Update(fromaddress, true); }
                                                                        // The task is added last, and the log line records
                                                                        // its number and the current time.
                                                                        agvtaskRepository.Add(dt_Agvtask, true);
                                                                        WriteLog.Info("Z_FQSB_UpTask").Write(@"Z_FQSB_UpTask接口调用开始" + dt_Agvtask.agv_tasknum + System.DateTime.Now, "Z_FQSB_UpTask");
                                                                        return WebResponseContent.Instance.OK();
                                                                    });
                                                                    // The break leaves the machine loop, so the direct
                                                                    // delivery step is not tried in this run. This
                                                                    // happens whether the transaction returned OK or the
                                                                    // MES error.
                                                                    break;
                                                                }
                                                                
                                                           
                                                    }
                                                }

                                            }
                                        }
                                        // Direct delivery needs a load request that reads True.
                                        if (bool.Parse(isSBWork) && SBtask == null)
                                        {
                                            // The newest stock row on the buffer location gives
                                            // the roll's barcode and material type; with none,
                                            // nothing is delivered.
                                            var fromMM = stockrep.Find(f => f.location_id == fromaddress.id).OrderByDescending(o => o.created_time).FirstOrDefault();
                                            //大极卷库是否有空货位，空货位需要是大极卷并且大极卷型号需要与库中物料属性一致
                                            if (fromaddress.location_state == LocationStateEnum.Free.ToString() && fromMM?.MaterialType == batchNo)
                                            {
                                                // This task runs from the route start to the machine
                                                // and carries the stock row's barcode. It starts in
                                                // Create state, unlike the store request, which
                                                // starts as WaitStockOut.
                                                dt_agvtask dt_Agvtask = new dt_agvtask()
                                                {
                                                    agv_materbarcode = fromMM.BarCode,
                                                    agv_barcode = "",//WMS告知AGV是否抱卷
                                                    agv_code = "正极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = FQSBPLC.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                agvtaskRepository.Add(dt_Agvtask, true);
         WriteLog.Info("Z_FQSB_UpTask").Write(@"Z_FQSB_UpTask" + dt_Agvtask.agv_tasknum + System.DateTime.Now, "Z_FQSB_UpTask");
                                                // The buffer is set Inbound so the Free check fails
                                                // on later runs until its state changes again.
                                                fromaddress.location_state = LocationStateEnum.Inbound.ToString();
                                                locRepository.Update(fromaddress, true);
                                                // Ends the machine loop after one delivery.
                                                break;
                                            }
                                            }
                                        
                                    }//batchNo==null
                                }//FQSBMachineStatus=True
                            }//SBtask==null
                        }//FQSBPLC!=null
                    }//foreach (var FQSB in listFQSB)
                    return;

                }
                catch (Exception e)
                {
                    // The message is logged with the current time, and the run ends without
                    // creating further tasks.
                    WriteLog.Info("Z_FQSB_UpTask").Write(@"Z_FQSB_UpTask" + e.Message + System.DateTime.Now, "Z_FQSB_UpTask");
                    return;
                }
                finally
                {
                    // Clearing the flag in finally lets the next scheduled call run even after an
                    // exception.
                    Interlocked.Exchange(ref _readZFQUPSignalso, 0);
                }
            }
        }
    }
}
