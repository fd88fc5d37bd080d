/*
 * Polls three coating-machine PLCs and, for the first one whose request can be served, creates one
 * AGV transport task for the "负极1号AGV" vehicle and locks the storage locations that task will use.
 * For each machine it reads the request flag, mode bits, batch and process name, then checks the
 * buffer positions that route to that machine. Each position's status comes from the AGV PLC, and
 * the stock and location tables say which roll may move. Depending on how many positions are empty
 * or loaded, it either asks MES for new material, moves stock into an empty buffer, or sends a
 * loaded buffer to the machine and writes its batch to the machine PLC. A shared interlock flag
 * keeps runs from overlapping, and any exception is logged and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Quartz;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {
        /// <summary>
        /// Takes no input and returns nothing; all effects are database rows, PLC writes and log
        /// lines. Each created task ends the loop over machines with break, so one run creates at
        /// most one task, and later machines wait for the next run.
        /// </summary>
        public static void F_TBSB_UpTask()
        {
            // Interlocked.Exchange sets the flag to 1 and returns the old value, so only a caller
            // that saw 0 enters. A call that arrives while a run is in progress returns at once
            // instead of waiting; the finally block puts the flag back to 0.
            if (Interlocked.Exchange(ref _readFTBUPSignalso, 1) == 0)
            {
                try
                {
                    // A new context is made per run, and every repository below is built on it, so
                    // all their reads and updates in this run go through the same context.
                    var context = new VOLContext();
                    var result = new WebResponseContent();
                    var tasknumberRep = new dt_task_numberRepository(context);
                    // The task-number service is handed tasknumberRep again on each GetTaskNumber
                    // call below, and every task number is "KH-" plus its result.
                    var tasknumber = new dt_task_numberService(tasknumberRep);
                    var locRepository = new base_ware_locationRepository(context);
                    var routRepository = new base_routing_tableRepository(context);
                    var pdagroupRepository = new bill_pda_groupdiskRepository(context);
                    var agvRepository = new dt_agvtaskRepository(context);
                    var stockRepository = new bill_group_stockRepository(context);
                    // The machines are checked in this list order, and each name is matched
                    // exactly against PLCName; a name with no matching client is skipped at 45.
                    List<string> tbsbs = new List<string>();
                    tbsbs.Add("负极1号涂布机");
                    tbsbs.Add("负极2号涂布机");
                    tbsbs.Add("负极3号涂布机");
                    // This client is used only to read buffer-position status at 72. That read
                    // takes a position name in place of the machine description used for the
                    // machine reads.
                    var plc = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                    foreach (var TBSB in tbsbs)
                    {
                        var plcTBSB = WCSService.Clients.Find(v => v.PLCName == TBSB);
                        if (plcTBSB == null) continue;
                        // The request flag is read as a string. If ReadValue returns null, the
                        // null-forgiving operator does not stop ToString from throwing, and the
                        // outer catch then ends the whole run.
                        var isDSMS = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request.ToString(), plcTBSB.PLCDescroption)!.ToString();
                        // The test is a string compare, so any value except exactly "False" counts
                        // as a raised request, such as "True" or an empty string.
                        if (isDSMS != "False")
                        {
                            // isSM is parsed later with bool.Parse, only in the paths that move a
                            // loaded buffer to the machine; a value other than "True" or "False"
                            // (any case) throws there.
                            var isSM = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_VX.ToString(), plcTBSB.PLCDescroption)!.ToString();
                            // The batch number is the key for every stock lookup below: a roll is
                            // only picked when its MaterialType equals this value.
                            var batchNo = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_CPHAO.ToString(), plcTBSB.PLCDescroption)!.ToString();
                            if (batchNo == null) continue;
                            var processName = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_GxDM.ToString(), plcTBSB.PLCDescroption)!.ToString();
                            // With no process name the machine is only logged through
                            // GetEquipmentInfo, with blank mode, batch and status fields, and no
                            // task is made for it.
                            if (string.IsNullOrEmpty(processName))
                            {
                                GetEquipmentInfo(plcTBSB.PLCDescroption, "", "", processName, "");
                            }
                            else
                            {
                                // DTSM and SSSM are mode bits read as strings; bool.Parse on them
                                // below throws on anything but "True" or "False", which the outer
                                // catch turns into a logged, ended run.
                                var DTSM = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_DTSM.ToString(), plcTBSB.PLCDescroption)!.ToString();
                                var SSSM = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_SSSM.ToString(), plcTBSB.PLCDescroption)!.ToString();
                                // Any row in the AGV task table that has this machine as source or
                                // target blocks new work for it. As a result a machine never gets
                                // a second task while one row for it exists.
                                if (agvRepository.FindFirst(f => f.agv_toaddress == plcTBSB.PLCDescroption || f.agv_fromaddress == plcTBSB.PLCDescroption) == null)
                                {
                                    // Each route ending at the machine starts at one buffer
                                    // position that feeds it. The log call at 83 reads entries [0]
                                    // and [1], so the code expects at least two such routes.
                                    var routTBSB = routRepository.Find(f => f.route_end == plcTBSB.PLCDescroption);
                                    // Positions are sorted by status into storedHCJ and emptyHCJ;
                                    // a position with any other status lands in neither list and
                                    // plays no part in the case choice below.
                                    var storedHCJ = new List<string>();
                                    var emptyHCJ = new List<string>();
                                    var flag = "";
                                    foreach (var r in routTBSB)
                                    {
                                        // A position that is already the target of an AGV task is
                                        // left out of both lists, so it counts neither as loaded
                                        // nor as empty.
                                        if (agvRepository.FindFirst(f => f.agv_toaddress == r.route_began ) == null)
                                        {
                                            locRepository.FindFirst(f => f.upper_code == r.route_began || f.down_code == r.route_began);
                                            // Status "2" puts the position in storedHCJ and "1" in
                                            // emptyHCJ. flag keeps only the last value read, or ""
                                            // when every position was skipped.
                                            flag = plc.ReadValue(ConveyorLineInfoDBName.TBSBDW_PLC_Request_ZT.ToString(), r.route_began)!.ToString();
                                            if (flag == "2")
                                            {
                                                storedHCJ.Add(r.route_began);
                                            }
                                            else if (flag == "1")
                                            {
                                                emptyHCJ.Add(r.route_began);
                                            }
                                        }
                                    }
                                    // Both halves of the status text print flag, which holds the
                                    // last status read in the loop above. For example, with reads
                                    // of "2" and then "1", both positions are logged as "1".
                                    GetEquipmentInfo(plcTBSB.PLCDescroption, isSM, batchNo, processName + "单面模式：" + DTSM + "双面模式" + SSSM, routTBSB[0].route_began + "的货位状态是" + flag + ";" + routTBSB[1].route_began + "的货位状态是" + flag);
                                    // Case choice on the counts: two empty positions lead to
                                    // fetching material for the first empty one; one loaded and
                                    // one empty lead to serving either the machine or the empty
                                    // position; two loaded lead to serving the machine. Any other
                                    // mix, such as one empty and none loaded, creates nothing.
                                    if (emptyHCJ.Count() == 2)
                                    {
                                        // In double-sided mode the material is requested from the
                                        // roll store through MES. In single-sided mode it is taken
                                        // from stock that already sits at positions routed to the
                                        // empty buffer.
                                        if (bool.Parse(SSSM))//双面模式
                                        {
                                            // The roll-store location is found by either code, and
                                            // only the LocationStateEnum.空闲 state lets the request
                                            // go ahead; any other state moves on to the next
                                            // machine.
                                            var jjkloc = locRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001");
                                            if (jjkloc.location_state != LocationStateEnum.空闲.ToString()) continue;
                                            // Task creation holds the lock on requestJJK, so it
                                            // does not run at the same time as any other code that
                                            // locks the same object.
                                            lock (requestJJK)
                                            {
                                                // The steps run through the repository's transaction
                                                // helper; the lambda's return value carries either
                                                // the MES refusal or OK.
                                                locRepository.DbContextBeginTransaction(() =>
                                                {
                                                    // This request task has the fixed strings "daiding"
                                                    // and "nou" in the barcode and source fields, and
                                                    // its state is "WaitStockOut" rather than
                                                    // TaskStateEnum.Create. Its target is the first
                                                    // empty buffer position.
                                                    var task = new dt_agvtask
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
                                                        agv_taskstate = "WaitStockOut",
                                                        agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                        agv_toaddress = emptyHCJ[0],
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1
                                                    };
                                                    // MES is called with the new task number before the
                                                    // task row is added. A null response means the
                                                    // request is not accepted.
                                                    var response = MESAPIInvoke.OutNeedStosk(task.agv_tasknum, null, 1, batchNo, processName, plcTBSB.PLCDescroption);
                                                    if (response == null)
                                                    {
                                                        // This return comes before any update in the lambda,
                                                        // so a refused request locks no location and adds no
                                                        // task.
                                                        return WebResponseContent.Instance.Error("负极大极卷库不通过要料申请");
                                                    }
                                                    // The roll-store location and the empty buffer
                                                    // position are both set to LocationStateEnum.锁定
                                                    // before the task row is added.
                                                    jjkloc.location_state = LocationStateEnum.锁定.ToString();
                                                    locRepository.Update(jjkloc, true);

                                                    var updatelocation = locRepository.FindFirst(f => f.down_code == emptyHCJ[0] || f.upper_code == emptyHCJ[0]);
                                                    updatelocation.location_state = LocationStateEnum.锁定.ToString();
                                                    locRepository.Update(updatelocation, true);
                                                    agvRepository.Add(task, true);
                                                    WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                    return WebResponseContent.Instance.OK();
                                                });
                                                // This break runs whether the lambda returned OK or
                                                // Error, so a refused MES request also ends this
                                                // pass over the machines.
                                                break;
                                            }
                                        }
                                        else if (bool.Parse(SSSM) == false)
                                        {
                                            // In single-sided mode the DTSM bit must also be true;
                                            // if it is not, the machine gets nothing in this run.
                                            if (!bool.Parse(DTSM)) continue;
                                            var materialModel = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_CPXX.ToString(), plcTBSB.PLCDescroption)!.ToString();
                                            // The material field is read as "mm*ss". The two parts
                                            // must match Remark2 and Remark3 of the stock row. A
                                            // value with no '*' gives only one part, so the [1]
                                            // index throws, and the catch then logs it and ends
                                            // the run for all machines.
                                            string mm = materialModel.Split('*')[0];
                                            string ss = materialModel.Split('*')[1];
                                            // The routes ending at the empty buffer position name
                                            // the source positions that can supply it; their start
                                            // codes are the candidate places for a matching roll.
                                            var RouTBDW = routRepository.Find(f => f.route_end == emptyHCJ[0]).Select(s => s.route_began).ToList();
                                            var stocks = new List<bill_group_stock>();
                                            for (int i = 0; i < RouTBDW.Count(); i++)
                                            {
                                                var location = locRepository.FindFirst(f => f.upper_code == RouTBDW[i] || f.down_code == RouTBDW[i]);
                                                // A roll qualifies only if it has this batch, lies
                                                // at the candidate location, and its Remark2 and
                                                // Remark3 equal the two parts of the material field.
                                                var stock = stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == location.id && f.Remark2 == mm && f.Remark3 == ss);
                                                if (stock != null)
                                                {
                                                    stocks.Add(stock);
                                                }
                                            }
                                            // With no qualifying roll the machine gets nothing,
                                            // and the loop goes on to the next machine.
                                            if (stocks.Count == 0) continue;
                                            // The roll with the greatest BarCode in string order
                                            // is chosen. For example, "B2" is picked over "B10",
                                            // because '2' sorts after '1'.
                                            var CBJstock = stocks.OrderByDescending(o => o.BarCode).First();
                                            var CBJlocation = locRepository.FindFirst(f => f.id == CBJstock.location_id);
                                            // The source location must be in state
                                            // LocationStateEnum.空货位, otherwise nothing moves; the
                                            // task then runs from that location's down_code to the
                                            // empty buffer position.
                                            if (CBJlocation.location_state != LocationStateEnum.空货位.ToString()) continue;
                                            var CBJstockTask = new dt_agvtask
                                            {
                                                agv_materbarcode = CBJstock.BarCode,
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = CBJlocation.down_code,
                                                agv_grade = 1,
                                                agv_materielid = batchNo,
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                agv_taskstate = TaskStateEnum.Create.ToString(),
                                                agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                agv_toaddress = emptyHCJ[0],
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };

                                            // The task is added first, and then both the source
                                            // location and the empty buffer position are set to
                                            // LocationStateEnum.锁定. This way the same roll and
                                            // slot are not chosen again on the next poll.
                                            agvRepository.Add(CBJstockTask, true);
                                            WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + CBJstockTask.agv_tasknum + CBJstock.BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                            CBJlocation.location_state = LocationStateEnum.锁定.ToString();
                                            locRepository.Update(CBJlocation, true);

                                            var updatelocation = locRepository.FindFirst(f => f.upper_code == emptyHCJ[0] || f.down_code == emptyHCJ[0]);
                                            updatelocation.location_state = LocationStateEnum.锁定.ToString();
                                            locRepository.Update(updatelocation, true);
                                            break;
                                        }
                                    }
                                    else if (storedHCJ.Count() == 1 && emptyHCJ.Count() == 1)
                                    {
                                        // Here one position is loaded and one is empty. The loaded
                                        // position is checked for a roll of the requested batch;
                                        // if none is found, the empty position is filled,
                                        // otherwise the loaded roll goes to the machine.
                                        var TBSBstock = new bill_group_stock();
                                        var location = locRepository.FindFirst(f => f.upper_code == storedHCJ[0] || f.down_code == storedHCJ[0]);
                                        // The lookup replaces the empty object made above, so
                                        // TBSBstock is null when the loaded position holds no roll
                                        // of this batch.
                                        TBSBstock = stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == location.id);
                                        if (TBSBstock == null)
                                        {
                                            // This repeats the two-empty-position paths (MES
                                            // request or move of matching stock), aimed at the one
                                            // empty position.
                                            if (bool.Parse(SSSM))//双面模式，申请要料
                                            {
                                                var jjkloc = locRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001");
                                                if (jjkloc.location_state != LocationStateEnum.空闲.ToString()) continue;
                                                lock (requestJJK)
                                                {
                                                    var task = new dt_agvtask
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
                                                        agv_taskstate = "WaitStockOut",
                                                        agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                        agv_toaddress = emptyHCJ[0],
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1
                                                    };
                                                    var response = MESAPIInvoke.OutNeedStosk(task.agv_tasknum, null, 1, batchNo, processName, plcTBSB.PLCDescroption);
                                                    // Leaving the lock block with continue releases the
                                                    // lock and moves on to the next machine, with
                                                    // nothing locked or added.
                                                    if (response == null) continue;
                                                    jjkloc.location_state = LocationStateEnum.锁定.ToString();
                                                    locRepository.Update(jjkloc, true);

                                                    var updatelocation2 = locRepository.FindFirst(f => f.down_code == emptyHCJ[0] || f.upper_code == emptyHCJ[0]);
                                                    updatelocation2.location_state = LocationStateEnum.锁定.ToString();
                                                    locRepository.Update(updatelocation2, true);
                                                    agvRepository.Add(task, true);
                                                    WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                    break;
                                                }
                                            }
                                            else if (bool.Parse(SSSM) == false)
                                            {
                                                // Same selection as the single-sided branch above:
                                                // the mm and ss parts, the highest BarCode among
                                                // matching rolls, and the LocationStateEnum.空货位
                                                // check.
                                                if (!bool.Parse(DTSM)) continue;
                                                var materialModel = plcTBSB.ReadValue(ConveyorLineInfoDBName.PLC_Request_CPXX.ToString(), plcTBSB.PLCDescroption)!.ToString();
                                                string mm = materialModel.Split('*')[0];
                                                string ss = materialModel.Split('*')[1];
                                                var RouTBDW = routRepository.Find(f => f.route_end == emptyHCJ[0]).Select(s => s.route_began).ToList();
                                                var stocks = new List<bill_group_stock>();
                                                for (int i = 0; i < RouTBDW.Count(); i++)
                                                {
                                                    var loc = locRepository.FindFirst(f => f.upper_code == RouTBDW[i] || f.down_code == RouTBDW[i]);
                                                    var stock = stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == loc.id && f.Remark2 == mm && f.Remark3 == ss);
                                                    if (stock != null)
                                                    {
                                                        stocks.Add(stock);
                                                    }
                                                }
                                                if (stocks.Count == 0) continue;
                                                var CBJstock = stocks.OrderByDescending(o => o.BarCode).First();
                                                var CBJlocation = locRepository.FindFirst(f => f.id == CBJstock.location_id);
                                                if (CBJlocation.location_state != LocationStateEnum.空货位.ToString()) continue;
                                                var CBJstockTask = new dt_agvtask
                                                {
                                                    agv_materbarcode = CBJstock.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = CBJlocation.down_code,
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                    agv_taskstate = TaskStateEnum.Create.ToString(),
                                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                    agv_toaddress = emptyHCJ[0],
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };

                                                // Unlike the similar branch above, this one locks
                                                // only the source location here; the empty buffer
                                                // position is locked at 271 after both inner
                                                // branches.
                                                agvRepository.Add(CBJstockTask, true);
                                                WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + CBJstockTask.agv_tasknum + CBJstock.BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                CBJlocation.location_state = LocationStateEnum.锁定.ToString();
                                                locRepository.Update(CBJlocation, true);
                                            }
                                            // This point is reached only after the single-sided
                                            // path has created its task, because the double-sided
                                            // path ends with break or continue inside the lock.
                                            var updatelocation = locRepository.FindFirst(f => f.upper_code == emptyHCJ[0] || f.down_code == emptyHCJ[0]);
                                            updatelocation.location_state = LocationStateEnum.锁定.ToString();
                                            locRepository.Update(updatelocation, true);
                                            break;
                                        }
                                        else
                                        {
                                            // Moving a loaded roll to the machine needs isSM to
                                            // parse as true; if it does not, the machine gets
                                            // nothing.
                                            if (!bool.Parse(isSM)) continue;
                                            // The MaterialType test always holds here, since the
                                            // lookup at 188 already filtered on batchNo; only the
                                            // location state decides.
                                            if (location.location_state == LocationStateEnum.空货位.ToString() && TBSBstock.MaterialType == batchNo)
                                            {
                                                // The source is the position name storedHCJ[0]
                                                // itself, while the two-loaded branch below uses the
                                                // location's upper_code.
                                                var task = new dt_agvtask
                                                {
                                                    agv_materbarcode = TBSBstock.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = storedHCJ[0],
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                    agv_taskstate = TaskStateEnum.Create.ToString(),
                                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                    agv_toaddress = plcTBSB.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                // The batch part of the barcode is the text before
                                                // the first '*'. It is copied into a 100-char array,
                                                // and the rest of the array stays '\0'. For example,
                                                // barcode "AB12*X" gives "AB12" followed by 96 NUL
                                                // chars. A part longer than 100 chars throws and
                                                // ends the run.
                                                char[] xTranDis = new char[100];
                                                string x1 = TBSBstock.BarCode.Split('*')[0];
                                                for (int i = 0; i < x1.Length; i++)
                                                {
                                                    xTranDis[i] = x1[i];
                                                }
                                                // In this branch the PLC write comes before the task
                                                // row is added, so if Add throws, the machine
                                                // already holds the batch while no task exists.
                                                bool startWriteGS = plcTBSB.WriteValue(ConveyorLineInfoDBName.PLC_Request_GSBD.ToString(), plcTBSB.PLCDescroption, new string(xTranDis));
                                                startWriteGS.ToString();
                                                WriteLog.Info("W_TBSB_BatchNo").Write("W_TBSB_BatchNo" + task.agv_tasknum + x1 + DateTime.Now.ToString(), "W_TBSB_BatchNo");
                                                agvRepository.Add(task, true);
                                                WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + task.agv_tasknum + TBSBstock.BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                location.location_state = LocationStateEnum.锁定.ToString();
                                                locRepository.Update(location, true);
                                                break;
                                            }
                                        }
                                    }
                                    else if (storedHCJ.Count() == 2)
                                    {
                                        // Here both positions are loaded; each one is checked for
                                        // a roll of the requested batch, and the rolls found are
                                        // collected in TBstocks.
                                        var TBstocks = new List<bill_group_stock>();
                                        var TBSBstock = new bill_group_stock();
                                        for (int i = 0; i < storedHCJ.Count(); i++)
                                        {
                                            var location = locRepository.FindFirst(f => f.upper_code == storedHCJ[i] || f.down_code == storedHCJ[i]);
                                            TBSBstock = stockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == location.id);
                                            if (TBSBstock != null)
                                            {
                                                TBstocks.Add(TBSBstock);
                                            }
                                        }
                                        if (TBstocks.Count() > 1)
                                        {
                                            // When both hold a matching roll, the greatest BarCode
                                            // in string order wins, as at 152, and it is sent to
                                            // the machine from the location's upper_code.
                                            var TBstock = TBstocks.OrderByDescending(o => o.BarCode).First();
                                            var xLocation = locRepository.FindFirst(f => f.id == TBstock.location_id);
                                            // The isSM check comes after the location lookup, so a
                                            // false isSM skips the machine only after the database
                                            // reads are done.
                                            if (!bool.Parse(isSM)) continue;
                                            if (xLocation.location_state == LocationStateEnum.空货位.ToString() && TBstock.MaterialType == batchNo)
                                            {
                                                var task = new dt_agvtask
                                                {
                                                    agv_materbarcode = TBstock.BarCode,
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = xLocation.upper_code,
                                                    agv_grade = 1,
                                                    agv_materielid = batchNo,
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                    agv_taskstate = TaskStateEnum.Create.ToString(),
                                                    agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                    agv_toaddress = plcTBSB.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                // Here the task is added and the source location
                                                // locked before the batch is written to the machine
                                                // PLC.
                                                agvRepository.Add(task, true);
                                                WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + task.agv_tasknum + TBstock.BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                xLocation.location_state = LocationStateEnum.锁定.ToString();
                                                locRepository.Update(xLocation, true);
                                                char[] xTranDis = new char[100];
                                                // The batch written is that of TBstock, the roll
                                                // being moved.
                                                string x1 = TBstock.BarCode.Split('*')[0];
                                                for (int i = 0; i < x1.Length; i++)
                                                {
                                                    xTranDis[i] = x1[i];
                                                }
                                                // The written string is the 100-char NUL-padded
                                                // batch built just above, sent to the same
                                                // PLC_Request_GSBD field used in the one-loaded
                                                // branch.
                                                bool startWriteGS = plcTBSB.WriteValue(ConveyorLineInfoDBName.PLC_Request_GSBD.ToString(), plcTBSB.PLCDescroption, new string(xTranDis));
                                                startWriteGS.ToString();
                                                WriteLog.Info("W_TBSB_BatchNo").Write("W_TBSB_BatchNo" + task.agv_tasknum + x1 + DateTime.Now.ToString(), "W_TBSB_BatchNo");
                                                break;
                                            }
                                        }
                                        else if (TBstocks.Count() == 1)
                                        {
                                            // With a single matching roll, the same move to the
                                            // machine applies. If isSM is false, or the state
                                            // check fails, the loop simply goes on to the next
                                            // machine.
                                            var xLocation = locRepository.FindFirst(f => f.id == TBstocks[0].location_id);
                                            if (bool.Parse(isSM))
                                            {
                                                if (xLocation.location_state == LocationStateEnum.空货位.ToString() && TBstocks[0].MaterialType == batchNo)
                                                {
                                                    var task = new dt_agvtask
                                                    {
                                                        agv_materbarcode = TBstocks[0].BarCode,
                                                        agv_barcode = "",
                                                        agv_code = "负极1号AGV",
                                                        agv_createtime = DateTime.Now,
                                                        agv_fromaddress = xLocation.upper_code,
                                                        agv_grade = 1,
                                                        agv_materielid = batchNo,
                                                        agv_qty = 1,
                                                        agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                        agv_taskstate = TaskStateEnum.Create.ToString(),
                                                        agv_tasktype = TaskTypeEnum.TaskType_Outbound.ToString(),
                                                        agv_toaddress = plcTBSB.PLCDescroption,
                                                        agv_userid = "WCS",
                                                        agv_worktype = 1
                                                    };
                                                    agvRepository.Add(task, true);
                                                    WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + task.agv_tasknum + TBstocks[0].BarCode + DateTime.Now.ToString(), "F_TBSB_UpTask");
                                                    xLocation.location_state = LocationStateEnum.锁定.ToString();
                                                    locRepository.Update(xLocation, true);
                                                    // Same 100-char NUL-padded batch write as in the
                                                    // other two branches that send a roll to the
                                                    // machine.
                                                    char[] xTranDis = new char[100];
                                                    string x1 = TBstocks[0].BarCode.Split('*')[0];
                                                    for (int i = 0; i < x1.Length; i++)
                                                    {
                                                        xTranDis[i] = x1[i];
                                                    }
                                                    bool startWriteGS = plcTBSB.WriteValue(ConveyorLineInfoDBName.PLC_Request_GSBD.ToString(), plcTBSB.PLCDescroption, new string(xTranDis));
                                                    startWriteGS.ToString();
                                                    WriteLog.Info("W_TBSB_BatchNo").Write("W_TBSB_BatchNo" + task.agv_tasknum + x1 + DateTime.Now.ToString(), "W_TBSB_BatchNo");
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A request flag of exactly "False" means the machine has nothing
                            // pending in this run.
                            continue;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception, such as a failed bool.Parse, a missing row or a short
                    // material field, is logged with its message and the time. It also ends the
                    // loop, so machines after the failing one are not checked in this run.
                    WriteLog.Info("F_TBSB_UpTask").Write("F_TBSB_UpTask" + Ex.Message + DateTime.Now.ToString(), "F_TBSB_UpTask");
                }
                finally
                {
                    // Resetting the flag in finally lets the next trigger run, even when this run
                    // ended with an exception.
                    Interlocked.Exchange(ref _readFTBUPSignalso, 0);
                }
            }
        }
    }
}
