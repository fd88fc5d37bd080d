/*
 * Runs one pass that plans AGV work for the machine PLCs listed in CBJPLCNAME. For each machine
 * with no open AGV task, it reads the work-order, latch, lot, process and mode signals. It then
 * sorts the machine's cache racks, found through the routing table, into loaded and empty lists
 * using the AGV PLC and the task table. An empty rack is filled either through a MES request
 * against the JJK location (double mode) or from matching stock routed to that rack (single mode).
 * A loaded rack is sent to the machine when the latch reads true. All repositories share one
 * VOLContext built per pass, and a static interlock keeps passes from overlapping.
 */
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.Services;
using DORDEBEX_Services.Repositories;
using TORVOBEX.WCSClient;
using Newtonsoft.Json.Linq;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {
        /// <summary>
        /// The method returns nothing: its results are AGV task rows, location state changes,
        /// GetEquipmentInfo records and log lines. A task created by the single-mode or delivery
        /// paths returns from the whole method, so later machines in the list wait for the next
        /// call.
        /// </summary>
        public static void TBSB_UpTask()
        {
            // Exchange writes 1 and returns the old value, so only a caller that finds 0 gets in.
            // A caller arriving while another pass runs returns at once and does no work. It also
            // never reaches the finally below, so it cannot clear the running pass's flag.
            if (Interlocked.Exchange(ref _readTBUPSignalso, 1) == 0) //判断是否有线程使用此方法,只有为0时才能调用这里
            {
                try
                {
                    // One context per pass, shared by every repository built below, so reads and
                    // the transaction wrappers all go through the same context.
                    VOLContext context = new VOLContext();

                    #region 物料对应的PLC 

                    Idt_task_numberRepository dt_task_NumberRepository = new dt_task_numberRepository(context);   //任务号

                    // The service draws the numbers embedded in every agv_tasknum created below.
                    dt_task_numberService dt_task_NumberService = new dt_task_numberService(dt_task_NumberRepository); //任务号


                    Ibase_ware_locationRepository ware_location = new base_ware_locationRepository(context);

                    Ibase_routing_tableRepository base_routingtable = new base_routing_tableRepository(context);  //路由表


                    Idt_agvtaskRepository dt_agv_Repository = new dt_agvtaskRepository(context);

                    Ibill_group_stockRepository Bill_group_stockRepository = new bill_group_stockRepository(context);

                    // Machines are served in this list order, so an earlier machine that gets a
                    // task through a returning path can hold back later ones until the next pass.
                    List<string> CBJPLCNAME = new List<string>() { "负极1号涂布机", "负极2号涂布机", "负极3号涂布机" };

                    #endregion

                    // The AGV PLC answers occupancy reads keyed by a rack or location code, not by
                    // a machine description.
                    PLCClient AGVPLC = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                    foreach (string TBSB in CBJPLCNAME)
                    {
                        // A name with no matching client is skipped silently.
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == TBSB);
                        if (plc != null)
                        {
                            // A machine whose description is the to- or from-address of any AGV
                            // task is left alone, so nothing new is planned for it while such a
                            // task exists.
                            if (dt_agv_Repository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption || f.agv_fromaddress == plc.PLCDescroption) == null) //判断是否有任务
                            {

                                #region 物料与PLC对应关系

                                // Each read value is turned into text and compared as text, so
                                // booleans arrive as "True"/"False" and rack signals as digit
                                // strings.
                                string product = plc.ReadValue(ConveyorLineInfoDBName.sProduct.ToString(), plc.PLCDescroption).ToString();

                                // A work-order signal of "False" is logged through
                                // GetEquipmentInfo and the machine is skipped; any other text goes
                                // on.
                                if (product == "False")
                                {
                                    SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + product, "", "");
                                    continue;
                                }
                                // The latch gates delivery from a loaded rack further down.
                                // bool.Parse accepts only true/false in any case, so other text
                                // throws and the outer catch ends the pass.
                                string product1 = plc.ReadValue(ConveyorLineInfoDBName.sProductLatch.ToString(), plc.PLCDescroption).ToString();

                                string batchNo = plc.ReadValue(ConveyorLineInfoDBName.sMaterialLotNo.ToString(), plc.PLCDescroption).ToString();
                                if (batchNo == null)
                                {
                                    SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDescroption, "", batchNo, "", "物料编码存");
                                    continue;
                                }

                                // The double-mode task number takes the second dash-separated part
                                // of processName.
                                string processName = plc.ReadValue(ConveyorLineInfoDBName.sVLSCode.ToString(), plc.PLCDescroption).ToString();

                                string singlemode = plc.ReadValue(ConveyorLineInfoDBName.sSingleMode.ToString(), plc.PLCDescroption).ToString();

                                string doublemode = plc.ReadValue(ConveyorLineInfoDBName.sDoubleMode.ToString(), plc.PLCDescroption).ToString();


                                // Routes ending at this machine give its cache racks as
                                // route_began. Single mode reuses this table to find the storage
                                // spots that feed a rack.
                                List<base_routing_table> routingTables = base_routingtable.Find(f => f.route_end == plc.PLCDescroption);

                                // Rack codes that hold a roll with no task taking it away.
                                List<string> storedHCJ = new List<string>();
                                // Rack codes reported empty.
                                List<string> emptyHCJ = new List<string>();
                                string cacheRackIsEmpty = "";//缓存架触发信号
                                                             //去查询对应涂布机每个缓存架是否有货，按有货和空分别添加到list里
                                foreach (base_routing_table r in routingTables)
                                {

                                    // A rack that already has a task heading to it is left out of
                                    // both lists.
                                    if (dt_agv_Repository.FindFirst(f => f.agv_toaddress == r.route_began) == null) //判断要去的缓存架是否有任务
                                    {

                                        // The rack's location row is matched on either code, so
                                        // its upper and lower codes can both be checked for tasks
                                        // leaving the rack.
                                        base_ware_location CHJWarelocation = ware_location.FindFirst(f => f.upper_code == r.route_began || f.down_code == r.route_began); //查询对应库位信息

                                        // The AGV PLC reports each rack as "2" when it holds a
                                        // roll and "1" when it is empty. Any other value leaves
                                        // the rack out of both lists, and so does a task that
                                        // already takes the roll from the rack.
                                        cacheRackIsEmpty = AGVPLC.ReadValue(ConveyorLineInfoDBName.sLocation.ToString(), r.route_began).ToString();
                                        if (cacheRackIsEmpty == "2" && dt_agv_Repository.FindFirst(f => f.agv_fromaddress == CHJWarelocation.upper_code || f.agv_fromaddress == CHJWarelocation.down_code) == null)
                                        {
                                            storedHCJ.Add(r.route_began);
                                        }
                                        else if (cacheRackIsEmpty == "1")
                                        { 
                                            emptyHCJ.Add(r.route_began);
                                        }

                                    }
                                }

                                #endregion

                                // Publishes the readings and both counts before any task is
                                // chosen; for example, two loaded racks and one empty rack give
                                // counts 2 and 1.
                                SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDescroption, product1, batchNo, processName + "单面模式：" + singlemode + "双面模式" + doublemode, "有货的缓存架数量是" + storedHCJ.Count().ToString() + ";空的缓存架数量是" + emptyHCJ.Count().ToString());

                                // Filling an empty rack is tried first, and only emptyHCJ[0], the
                                // first empty rack in routing-table order, is ever targeted.
                                if (emptyHCJ.Count() > 0)
                                {
                                    #region 去大极卷库上料
                                    // When doublemode parses true, the single-mode else-if is
                                    // never tried, even if this branch creates nothing; control
                                    // then goes on to delivery.
                                    if (bool.Parse(doublemode))
                                    {
                                        // Holds back while a task runs from an FJ address into
                                        // JJK, or while a "nou"-sourced task heads to an address
                                        // containing both HCJ and FJ, so a new request waits for
                                        // those to finish.
                                        if (dt_agv_Repository.FindFirst(f =>
                                        (f.agv_toaddress.Contains("JJK")
                                        && f.agv_fromaddress.Contains("FJ"))
                                        || (f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("FJ"))) == null)
                                        {
                                            // The JJK location must be Free in the table, and the
                                            // AGV PLC must report "1" at FJXL-JJK001; unless both
                                            // hold, nothing is created.
                                            base_ware_location jjkloc = ware_location.FindFirst(f => f.down_code == "FJXL-JJK001" || f.upper_code == "FJSL-JJK001");
                                            string rgv = AGVPLC.ReadValue(ConveyorLineInfoDBName.sLocation.ToString(), "FJXL-JJK001").ToString();
                                            if (jjkloc.location_state == LocationStateEnum.Free.ToString() && rgv == "1")
                                            {


                                                // requestFJJK serialises this block with any other
                                                // code that locks the same object.
                                                lock (requestFJJK)
                                                {

                                                    // The MES call, the location locks and the task
                                                    // insert run inside DbContextBeginTransaction; the
                                                    // lambda returns an error or OK result.
                                                    ware_location.DbContextBeginTransaction(() =>
                                                    {
                                                        // The pickup address is the fixed "nou" and the drop
                                                        // is the empty rack. The state is WaitStockOut, not
                                                        // the Create used elsewhere. The number ends with
                                                        // part of processName: if GetTaskNumber gives 1005
                                                        // and processName is "P-07-X", the number is
                                                        // "KH-1005-07". A processName with no dash makes
                                                        // index 1 throw.
                                                        dt_agvtask dt_Agvtask = new dt_agvtask()
                                                        {
                                                            agv_materbarcode = "daiding",
                                                            agv_barcode = "",
                                                            agv_code = "负极1号AGV",
                                                            agv_createtime = DateTime.Now,
                                                            agv_fromaddress = "nou",
                                                            agv_grade = 1,
                                                            agv_materielid = batchNo,
                                                            agv_qty = 1,
                                                            agv_tasknum = "KH-" + dt_task_NumberService.GetTaskNumber(dt_task_NumberRepository, 1) + "-" + processName.Split('-')[1],
                                                            agv_taskstate = Enum.GetName(typeof(TaskAGVTypestate), TaskAGVTypestate.WaitStockOut),
                                                            agv_tasktype = "TaskType_Outbound",
                                                            agv_toaddress = emptyHCJ[0],
                                                            agv_userid = "WCS",
                                                            agv_worktype = 1
                                                        };


                                                        // MES receives the task number, lot, process code
                                                        // and machine description; a null answer returns an
                                                        // error before any location or task is written.
                                                        var b = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, null, 2, batchNo, processName, plc.PLCDescroption);

                                                        if (b == null)
                                                        {
                                                            return WebResponseContent.Instance.Error("负极大极卷库不通过要料申请");
                                                        }

                                                        // Locking the JJK location makes the Free check
                                                        // above fail for later passes while it stays locked.
                                                        jjkloc.location_state = LocationStateEnum.OutboundLocked.ToString();

                                                        ware_location.Update(jjkloc, true);

                                                        // The target rack's location is also locked when the
                                                        // rack code contains HCJ, found by either of its
                                                        // codes.
                                                        if (dt_Agvtask.agv_toaddress.Contains("HCJ"))
                                                        {
                                                            base_ware_location hjcloc = ware_location.FindFirst(f => f.down_code == emptyHCJ[0] || f.upper_code == emptyHCJ[0]);
                                                            hjcloc.location_state = LocationStateEnum.OutboundLocked.ToString();
                                                            ware_location.Update(hjcloc, true);
                                                        }

                                                        // The task is saved last. Its to-address keeps this
                                                        // rack out of both lists in later passes, and its
                                                        // "nou" source trips the duplicate check above.
                                                        dt_agv_Repository.Add(dt_Agvtask, true);

                                                        WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + dt_Agvtask.agv_tasknum + DateTime.Now.ToString(), "F_TBSB_UpTask");

                                                        return WebResponseContent.Instance.OK();
                                                    });
                                                    // After this block, the loop moves to the next
                                                    // machine whatever the transaction returned, so
                                                    // delivery is not tried for this machine in the same
                                                    // pass.
                                                    continue;
                                                }

                                            }
                                        }
                                    }
                                    #endregion

                                    #region 缓存架取料
                                    else if (bool.Parse(singlemode))
                                    {
                                        // Single mode reads a code of the form contract*packing:
                                        // "C12*P3" gives contractNo "C12" and packingId "P3". An
                                        // empty code skips the machine. A code with no '*' makes
                                        // index 1 throw, and the outer catch ends the pass.
                                        string kgslMaterialId = plc.ReadValue(ConveyorLineInfoDBName.sKGSLMaterialCode.ToString(), plc.PLCDescroption).ToString();
                                        if (String.IsNullOrEmpty(kgslMaterialId)) continue;
                                        string contractNo = kgslMaterialId.Split('*')[0];
                                        string packingId = kgslMaterialId.Split('*')[1];

                                        // Routes ending at the empty rack list the storage codes
                                        // that can feed it.
                                        List<string> storerTypeList = base_routingtable.Find(f => f.route_end == emptyHCJ[0]).Select(s => s.route_began).ToList();

                                        List<bill_group_stock> bill_s = new List<bill_group_stock>();
                                        for (int i = 0; i < storerTypeList.Count(); i++)
                                        {
                                            // The storage location is found by either code before
                                            // its stock is looked up.
                                            base_ware_location base_C = ware_location.FindFirst(f => f.upper_code == storerTypeList[i] || f.down_code == storerTypeList[i]);

                                            // Stock counts only if it matches the machine's lot,
                                            // sits at this storage location, and carries the same
                                            // contract and packing numbers in Remark2 and Remark3.
                                            bill_group_stock bill_group_Stock = Bill_group_stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == base_C.id && f.Remark2 == contractNo && f.Remark3 == packingId);
                                            if (bill_group_Stock != null)
                                            {
                                                bill_s.Add(bill_group_Stock);
                                            }

                                        }

                                        // With no matching stock, the machine is skipped, which
                                        // also bypasses delivery for it.
                                        if (bill_s.Count == 0) continue;

                                        // The greatest BarCode wins, compared as strings, so "B9"
                                        // is taken before "B10".
                                        bill_group_stock CBJstock = bill_s.OrderByDescending(o => o.BarCode).First();

                                        base_ware_location islocation = ware_location.FindFirst(f => f.id == CBJstock.location_id);

                                        // Only a location still in Stored state is moved;
                                        // otherwise nothing is created here and control falls
                                        // through to delivery.
                                        if (islocation.location_state == LocationStateEnum.Stored.ToString())
                                        {
                                            ware_location.DbContextBeginTransaction(() =>
                                            {
                                                // Picks up at the storage location's down_code and
                                                // drops at the empty rack, in state Create with a
                                                // number carrying no process suffix.
                                                dt_agvtask dt_Agvtask = new dt_agvtask()
                                                {
                                                    agv_materbarcode = CBJstock.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = islocation.down_code,
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + dt_task_NumberService.GetTaskNumber(dt_task_NumberRepository, 1),
                                                    agv_taskstate = Enum.GetName(typeof(TaskAGVTypestate), TaskAGVTypestate.Create),
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = emptyHCJ[0],
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                dt_agv_Repository.Add(dt_Agvtask, true);

                                                WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + dt_Agvtask.agv_tasknum + CBJstock.BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");

                                                // The storage location is locked so later passes do
                                                // not pick the same stock.
                                                islocation.location_state = LocationStateEnum.OutboundLocked.ToString();

                                                ware_location.Update(islocation, true);

                                                // The target rack is locked as well, found by either
                                                // code.
                                                base_ware_location loc = ware_location.FindFirst(f => f.upper_code == emptyHCJ[0] || f.down_code == emptyHCJ[0]);

                                                loc.location_state = LocationStateEnum.OutboundLocked.ToString();

                                                ware_location.Update(loc, true);

                                                return WebResponseContent.Instance.OK();
                                            });
                                            // Ends the whole pass after a single-mode task; the
                                            // finally still clears the interlock.
                                            return;
                                        }
                                    }
                                    #endregion
                                }

                                #region 缓存架送料到涂布机
                                // Delivery runs only when some rack is loaded and the latch reads
                                // true; with the latch false, loaded rolls stay on their racks.
                                if (storedHCJ.Count() > 0 && bool.Parse(product1))
                                {
                                    // Exactly two or exactly one loaded rack is handled; with
                                    // three or more, neither branch runs and nothing is delivered.
                                    if (storedHCJ.Count() == 2)
                                    {
                                        List<bill_group_stock> bill_s = new List<bill_group_stock>();
                                        for (int i = 0; i < storedHCJ.Count(); i++)
                                        {
                                            base_ware_location base_C = ware_location.FindFirst(f => f.upper_code == storedHCJ[i] || f.down_code == storedHCJ[i]);

                                            // Only the lot is matched here; contract and packing
                                            // numbers are not checked for delivery.
                                            bill_group_stock bill_group_Stock = Bill_group_stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == base_C.id);
                                            if (bill_group_Stock != null)
                                            {
                                                bill_s.Add(bill_group_Stock);
                                            }

                                        }

                                        // If neither rack holds stock for this lot, no task is
                                        // made, yet the return below still ends the pass.
                                        if (bill_s.Count() > 0)
                                        {
                                            // As in single mode, the greatest BarCode string is
                                            // chosen between the two racks.
                                            bill_group_stock TBstock = bill_s.OrderByDescending(o => o.BarCode).First();
                                            base_ware_location location = ware_location.FindFirst(f => f.id == TBstock.location_id);
                                            // The pickup is the loaded rack whose code equals the
                                            // chosen location's upper or lower code. The drop is
                                            // the machine description, which blocks this machine
                                            // in later passes while the task exists.
                                            dt_agvtask dt_Agvtask = new dt_agvtask()
                                            {
                                                agv_materbarcode = TBstock.BarCode,
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = storedHCJ.Find(c => c == location.upper_code || c == location.down_code),
                                                agv_grade = 1,
                                                agv_materielid = batchNo,
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + dt_task_NumberService.GetTaskNumber(dt_task_NumberRepository, 1),
                                                agv_taskstate = Enum.GetName(typeof(TaskAGVTypestate), TaskAGVTypestate.Create),
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = plc.PLCDescroption,
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };

                                            dt_agv_Repository.Add(dt_Agvtask, true);

                                            WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + dt_Agvtask.agv_tasknum + "\t" + DateTime.Now.ToString(), "F_TBSB_UpTask");

                                            // Only the rack's location is locked; nothing is
                                            // recorded against the machine besides the task
                                            // itself.
                                            location.location_state = LocationStateEnum.OutboundLocked.ToString();
                                            ware_location.Update(location, true);
                                        }

                                        // With two loaded racks, the pass ends here whether or not
                                        // a task was made.
                                        return;
                                    }
                                    // With one loaded rack, its stock is used directly.
                                    if (storedHCJ.Count() == 1)
                                    {
                                        base_ware_location location = ware_location.FindFirst(f => f.upper_code == storedHCJ[0] || f.down_code == storedHCJ[0]);

                                        // When this rack holds no stock for the lot, the loop goes
                                        // on to the next machine instead of returning.
                                        bill_group_stock bill_group_Stock = Bill_group_stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == location.id);
                                        if (bill_group_Stock != null)
                                        {
                                            dt_agvtask dt_Agvtask = new dt_agvtask()
                                            {
                                                agv_materbarcode = bill_group_Stock.BarCode,
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = storedHCJ[0],
                                                agv_grade = 1,
                                                agv_materielid = batchNo,
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + dt_task_NumberService.GetTaskNumber(dt_task_NumberRepository, 1),
                                                agv_taskstate = Enum.GetName(typeof(TaskAGVTypestate), TaskAGVTypestate.Create),
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = plc.PLCDescroption,
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };

                                            dt_agv_Repository.Add(dt_Agvtask, true);

                                            WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + dt_Agvtask.agv_tasknum + "\t" + DateTime.Now.ToString(), "F_TBSB_UpTask");

                                            location.location_state = LocationStateEnum.OutboundLocked.ToString();
                                            ware_location.Update(location, true);

                                            // A delivered roll ends the pass, so later machines
                                            // wait for the next call.
                                            return;
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception, such as a bool.Parse or Split index failure, is logged with
                    // its message and time, and machines not yet visited wait for the next call.
                    WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + ex.Message + DateTime.Now.ToString(), "F_TBSB_UpTask");
                }
                finally
                {
                    // Clearing the flag in finally means a return or an exception still lets the
                    // next pass in.
                    Interlocked.Exchange(ref _readTBUPSignalso, 0);

                }
            }
        }
    }
}
