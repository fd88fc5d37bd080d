/*
 * Reads AGV task feedback from a PLC and applies it to the task, location and stock tables, to MES
 * and to conveyor station signals. UpdateState is a guarded poll: only one call runs at a time,
 * and it reads the execute, DataOver and ReportAck flags once. When a new record is waiting, the
 * call reads its task number and stage. Stages 1 and 3 move the task row to Executing or
 * ExecutingEnd. Stage 2 releases the source location and, for some sources, sends MES an out-stock
 * move; stage 4 books the load onto its destination and moves the row to history; stage 5 handles
 * a cancellation. Each handled record is answered with DataOver = 1, and a later call resets
 * DataOver to 0 once the PLC drops execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HslCommunication.Profinet.Omron;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Quartz;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Extensions;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;
using Task = System.Threading.Tasks.Task;

namespace TORVOBEX.SchedulerExecute.AGV
{
    public partial class AGVSchedulerExecute
    {
        /// <summary>
        /// Reentry flag for UpdateState: 0 while idle, 1 while a call is running.
        /// Interlocked.Exchange swaps in 1 and returns the old value, so only the caller that sees
        /// 0 does the work. A caller that finds 1 returns at once, without waiting or queuing. The
        /// finally block puts 0 back on every exit path, including the early returns and the caught
        /// exceptions.
        /// </summary>
        private static int _readUpdateAGVTaskSignalso = 0;

        /// <summary>
        /// Handles one round of the AGV feedback handshake for the given PLC client. The flags are
        /// read once at the start and every decision uses that snapshot. Stages 1 to 5 update or
        /// remove the task and answer with DataOver = 1. A later call that sees execute dropped
        /// while DataOver is still 1 resets DataOver. Exceptions are logged and not rethrown, so
        /// the caller never sees them and no acknowledgement is written for the failed round.
        /// </summary>
        public static void UpdateState(PLCClient plcClient)
        {
            //原子操作，防止多线程重复读取
            if (Interlocked.Exchange(ref _readUpdateAGVTaskSignalso, 1) == 0)
            {
                try
                {
                    // A null client returns straight away; the finally block still clears the
                    // reentry flag.
                    if (plcClient == null)
                    {
                        return;
                    }
                    // A new context is created for each call, and every repository and the
                    // numbering service below are built on this single instance.
                    var db = new VOLContext();
                    Idt_task_numberRepository dt_Task_NumberRepository = new dt_task_numberRepository(db);
                    Idt_agvtaskRepository dt_AGVTaskRepository = new dt_agvtaskRepository(db);
                    Idt_agvtask_htyRepository dt_AGVTask_HisRepository = new dt_agvtask_htyRepository(db);
                    // Locations are matched throughout on either upper_code or down_code, so a
                    // task address can name either code of a location.
                    Ibase_ware_locationRepository warelocation = new base_ware_locationRepository(db);
                    // Stock records are looked up by barcode, and where several match, the newest
                    // by created_time is used.
                    Ibill_group_stockRepository group_StockRepository;
                    group_StockRepository = new bill_group_stockRepository(db);
                    // The numbering service is used only by the cancel stage, to issue a
                    // replacement task number.
                    dt_task_numberService _dttask_numberservice = new dt_task_numberService(dt_Task_NumberRepository);
                    // When this reads 1 and dataOver reads 0, the task number and stage below are
                    // read and processed.
                    int execute = Convert.ToInt32(plcClient.ReadValue(TaskDBName.ReadUpdateAGVTask.ToString()));
                    // DataOver is the acknowledgement written back by this method: 1 after a
                    // record is handled, 0 again once execute has dropped. Both flags are read
                    // once here, so the branches below act on these values even after DataOver is
                    // rewritten.
                    int dataOver = Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString()));

                    //从PLC反馈信息中获取，任务号和任务状态
                    int ReportAckAGV = Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_ReportAck.ToString()));
                    // When ReportAck is 1, DataOver is forced to 0 and read back up to five times
                    // at 300 ms intervals, with 0 rewritten after each mismatch, so at most 1.5 s
                    // is spent waiting. The local dataOver keeps the value read above, so this
                    // reset does not change which branch runs later in this call.
                    if (ReportAckAGV == 1)
                    {
                        plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 0);
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(300);
                            if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 0)
                                {
                                break;
                            }
                            else{
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 0);
                            }
                            
                        }
                    }
                    // Only a fresh record is handled: execute is raised and no acknowledgement is
                    // outstanding. While DataOver is still 1 from the previous record, this block
                    // is skipped and that record's side effects are not repeated.
                    if (1== execute && dataOver == 0)
                    {

                      // The task number arrives as text and is later matched exactly against
                      // agv_tasknum.
                      string  taskId = plcClient.ReadValue(TaskDBName.FeedBackAGV_TaskNum.ToString()).ToString();
                        // When the text contains a backspace character, Remove(0, 1) drops the
                        // first character, whatever position the backspace has. For example,
                        // "\bKH-0001" becomes "KH-0001".
                        if (taskId.Contains("\b"))
                        {
                            taskId = taskId.Remove(0, 1);
                        }
                        // int.Parse throws on text that is not a whole number. The catch below
                        // only logs it, so no acknowledgement is written and the record stays
                        // pending.
                        int taskState = int.Parse(plcClient.ReadValue(TaskDBName.FeedBackAGV_TaskState.ToString()).ToString());
                        // Stage 0 is ignored: the call returns without touching DataOver, so the
                        // handshake stays as it is.
                        if (taskState == 0)
                        {
                            return;
                        }
                        WriteLog.Info("AGV更新任务状态").Write("任务号" + taskId + "任务状态" + taskState, "AGV更新任务状态");
                        //获取agv正在执行的任务
                        var agvTask = dt_AGVTaskRepository.Find(r => r.agv_tasknum == taskId).ToList().FirstOrDefault();

                        // Stage 1 sets the row to Executing and stamps agv_finishedtime with the
                        // current time.
                        if (1 == taskState)
                        {
                            if (agvTask == null)
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号不存在任务列表里，" + taskId + DateTime.Now.ToString() + "任务起点执行中状态确认1", "AGV更新任务状态");
                                return;
                            }
                            // A repeat of stage 1 for a task already in Executing is acknowledged
                            // early and logged but does not return, so the update and the
                            // acknowledgement loop below run again.
                            if (agvTask.agv_taskstate == AGVTaskStateEnum.Executing.ToString())
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS再次写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务起点执行中状态确认1", "AGV更新任务状态");
                            }
                            agvTask.agv_taskstate = AGVTaskStateEnum.Executing.ToString();
                            agvTask.agv_finishedtime = DateTime.Now;

                            dt_AGVTaskRepository.Update(agvTask, true);
                            // Acknowledgement loop, repeated after each stage: write DataOver = 1,
                            // then up to five times wait 300 ms and read it back. The loop stops
                            // when the value reads 1 and rewrites it otherwise, for at most six
                            // writes and 1.5 s of waiting. If the value still does not read 1, the
                            // method carries on without an error.
                            plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            for (int i = 0; i < 5; i++)
                            {
                                Thread.Sleep(300);
                                if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                {
                                    break;
                                }
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            }

                            WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + "任务起点执行中状态确认1", "AGV更新任务状态");
                        }

                        else if (2 == taskState)
                        {
                            // Stage 2 proceeds only for a task in Executing. A null row, a task
                            // already in FinishedStart (a repeated report) and a task in any other
                            // state are each acknowledged and left unchanged.
                            if (agvTask == null)
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号不存在任务列表里，" + taskId + DateTime.Now.ToString() + "任务起点完成状态确认1", "AGV更新任务状态");
                                return;
                            }
                            if (agvTask.agv_taskstate == AGVTaskStateEnum.FinishedStart.ToString())
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS再次写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务起点完成状态确认1", "AGV更新任务状态");
                                return;
                            }
                            else if (agvTask.agv_taskstate != AGVTaskStateEnum.Executing.ToString())
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号的任务状态不是起点执行中，" + taskId + DateTime.Now.ToString() + "任务起点完成状态确认1", "AGV更新任务状态");
                                return;
                            }
                            // A task number containing ':' marks one segment of a split task,
                            // which is closed here at once. A ZZLJ start location goes back to
                            // EMPTY, and the row moves to history as Finshed and is deleted. Such
                            // a row never reaches FinishedStart, unlike a plain task.
                            if (agvTask.agv_tasknum.Contains(":"))
                            {
                                if (agvTask.agv_fromaddress.Contains("ZZLJ"))
                                {
                                    base_ware_location locationFrom = warelocation.FindFirst(f => f.upper_code == agvTask.agv_fromaddress || f.down_code == agvTask.agv_fromaddress);
                                    if (locationFrom != null)
                                    {
                                        locationFrom.location_state = LocationStateEnum.EMPTY.ToString();
                                        warelocation.Update(locationFrom, true);
                                    }
                                }
                                dt_AGVTask_HisRepository.AddTaskHistory(agvTask, OperateType.Finshed.ToString());
                                dt_AGVTaskRepository.Delete(agvTask, true);
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                for (int i = 0; i < 5; i++)
                                {
                                    Thread.Sleep(300);
                                    if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                    {
                                        break;
                                    }
                                    plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                }
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务起点完成状态确认1", "AGV更新任务状态");
                            }
                            else
                            {

                               


                                bill_group_stock bill_Group_Stock = new bill_group_stock();
                                // && binds tighter than ||, so the stock is left alone on three
                                // routes: from 0201 to ZZLJ, from WLX to 0101, and any task to
                                // GMHX. Every other route unlinks the load's newest stock record
                                // from its location before the source is released.
                                if (!(agvTask.agv_fromaddress.Contains("0201") && agvTask.agv_toaddress.Contains("ZZLJ") || agvTask.agv_fromaddress.Contains("WLX") && agvTask.agv_toaddress.Contains("0101") || agvTask.agv_toaddress.Contains("GMHX")))
                                    {
                                    // For HXWLX targets agv_materbarcode holds several barcodes
                                    // separated by ';'. When the source is KPHLX, the field is the
                                    // JSON list that the end stages parse, so no stock is touched
                                    // here.
                                    if (agvTask.agv_toaddress.Contains("HXWLX"))
                                    {
                                        if (agvTask.agv_fromaddress.Contains("KPHLX") == false)
                                        {
                                            //新增分品次字段
                                            string[] materbarcode = agvTask.agv_materbarcode.Split(";");
                                            // Each barcode's newest record is unlinked from its
                                            // location, and barcodes with no record are skipped.
                                            // "A;B;C" runs three lookups, while "A;A;B" stops
                                            // after the first because its first two entries match.
                                            // A trailing ';' adds an empty entry that is looked up
                                            // too.
                                            var i = 0;
                                            while (i < materbarcode.Count())
                                            {
                                                bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == materbarcode[i]).OrderByDescending(f => f.created_time).FirstOrDefault();
                                                if (bill_Group_Stock != null)
                                                {
                                                    bill_Group_Stock.location_id = null;
                                                    group_StockRepository.Update(bill_Group_Stock, true);
                                                }
                                                
                                                // When the first two barcodes in the list are
                                                // identical, only the first entry is processed,
                                                // which avoids updating the same stock twice.
                                                if (materbarcode.Length > 1 && materbarcode[0].Equals(materbarcode[1]))
                                                {
                                                    break;
                                                }
                                                i++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other targets carry a single barcode, so the whole
                                        // agv_materbarcode text is looked up as one value.
                                        bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == agvTask.agv_materbarcode).OrderByDescending(f => f.created_time).FirstOrDefault();
                                        if (bill_Group_Stock != null)
                                        {
                                            bill_Group_Stock.location_id = null;
                                            group_StockRepository.Update(bill_Group_Stock, true);
                                        }
                                    }
                                }
                                // The source location becomes UsedFree once the load has left it.
                                // If no location matches, this step and the station clearing below
                                // are skipped.
                                base_ware_location locationFrom = warelocation.Find(f => f.upper_code == agvTask.agv_fromaddress || f.down_code == agvTask.agv_fromaddress).FirstOrDefault();
                                if (locationFrom != null)
                                {
                                    locationFrom.location_state = LocationStateEnum.UsedFree.ToString();
                                    warelocation.Update(locationFrom, true);

                                    #region 料框回传清料
                                    // Clearing the station sends 0 to OnStation when the last
                                    // stock record looked up is "OK" and to NGStation otherwise.
                                    // bill_Group_Stock is the record found above (null if none),
                                    // or the blank one created at the start of this branch.
                                    if (agvTask.agv_fromaddress.Contains("HCJ") || agvTask.agv_fromaddress.Contains("CBJ") || agvTask.agv_fromaddress.Contains("JJK") || agvTask.agv_fromaddress.Contains("ZZLJ"))
                                    {
                                        //清料
                                        if (bill_Group_Stock?.MaterialStatus == "OK")
                                        {
                                            plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_fromaddress, 0);
                                        }
                                        else
                                        {
                                            plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_fromaddress, 0);
                                        }
                                    }
                                    #endregion

                                }
                                // MES is told that material left the source. The third argument is
                                // 1 for a JJK address containing 'Z' and 2 for one containing 'F',
                                // tested in that order. It is 3 for 0101 or 0201 sources and 4 for
                                // FBT sources. A JJK address with neither letter makes no call,
                                // and only the blank MESback is checked.
                                if (agvTask.agv_fromaddress.Contains("JJK"))
                                {
                                    var mESback = new MESback();
                                    if (agvTask.agv_fromaddress.Contains("Z"))//正极
                                    {
                                        mESback = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 1, 0);
                                    }
                                    else if (agvTask.agv_fromaddress.Contains("F"))//负极
                                    {
                                        mESback = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 2, 0);
                                    }
                                    // An error code above zero returns before the state change and
                                    // the acknowledgement. The row stays Executing and DataOver is
                                    // not set, so a later call that sees the same record runs this
                                    // branch again. The location and stock changes made above are
                                    // not undone.
                                    if (mESback.Code > 0)
                                    {
                                        var ex = new Exception(mESback.Message);
                                        return;
                                    }
                                    WriteLog.Info("AGV更新任务状态").Write("WCS反馈WMS任务号" + taskId + "任务起点完", "AGV更新任务状态");
                                }
                                else if (agvTask.agv_fromaddress.Contains("0101") || agvTask.agv_fromaddress.Contains("0201"))//空框
                                {
                                    var mESback = new MESback();
                                    if (agvTask.agv_toaddress.Contains("ZZLJ"))
                                    {
                                        // An empty-tray move to ZZLJ reports the literal material
                                        // text "空托盘" instead of the task's material id.
                                        mESback = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, "空托盘", 3, 0);

                                    }
                                    else
                                    {
                                        mESback = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 3, 0);
                                    }
                                    if (mESback.Code > 0)
                                    {
                                        var ex = new Exception(mESback.Message);
                                        return;
                                    }
                                    WriteLog.Info("AGV更新任务状态").Write("WCS反馈WMS任务号" + taskId + "任务起点完", "AGV更新任务状态");
                                }
                                else if (agvTask.agv_fromaddress.Contains("FBT"))//烘烤物料
                                {
                                    // The lookup uses this task's own number, so it finds the row
                                    // only when agv_remark is "true". The quantity sent with
                                    // argument 4 is agv_qty converted to int.
                                    dt_agvtask task = dt_AGVTaskRepository.FindFirst(f => f.agv_remark == "true" && f.agv_tasknum == taskId);
                                    if (task != null)
                                    {
                                        MESback back = new MESback();
                                        back = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 4, Convert.ToInt32(task.agv_qty));
                                        if (back.Code > 0)
                                        {
                                            var ex = new Exception(back.Message);
                                        }
                                    }
                                }
                                // The task is saved as FinishedStart only after the location,
                                // stock and MES steps above succeed; it is set only here because
                                // those updates save the shared context, state included.
                                agvTask.agv_taskstate = AGVTaskStateEnum.FinishedStart.ToString();
                                dt_AGVTaskRepository.Update(agvTask, true);
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                for (int i = 0; i < 5; i++)
                                {
                                    Thread.Sleep(300);
                                    if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                    {
                                        break;
                                    }
                                    plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                }
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务起点完成状态确认1", "AGV更新任务状态");
                            }


                        }
                        else if (3 == taskState)
                        {
                            // Stage 3: a null row is acknowledged and ignored. A repeat for a task
                            // already in ExecutingEnd is acknowledged and logged but falls through
                            // and is handled again.
                            if (agvTask == null)
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号不存在任务列表里，" + taskId + DateTime.Now.ToString() + "任务终点执行中状态确认1", "AGV更新任务状态");
                                return;
                            }
                            if(agvTask.agv_taskstate == AGVTaskStateEnum.ExecutingEnd.ToString())
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS再次写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务终点执行中状态确认1", "AGV更新任务状态");
                            }
                            // A task number containing ':' is one segment of a split task.
                            // Reaching stage 3 on a segment treats the whole group as failed:
                            // every task whose number starts with the text before the first ':'
                            // and then ':' is moved to history as Error and deleted. For "A100:2"
                            // these are "A100:1", "A100:2", ...
                            if (agvTask.agv_tasknum.Contains(":"))
                            {
                                var taskidsplit = agvTask.agv_tasknum.Split(":");
                                // The matching rows are materialised with ToList before the loop,
                                // so deleting them one by one does not change the query being
                                // enumerated. The reporting segment itself is among them, because
                                // its number starts with the same prefix and ':'.
                                foreach (var item in dt_AGVTaskRepository.Find(v => v.agv_tasknum.StartsWith(taskidsplit[0] + ":")).ToList())
                                {
                                    dt_AGVTask_HisRepository.AddTaskHistory(item, OperateType.Error.ToString());
                                    dt_AGVTaskRepository.Delete(item, true);

                                    // Each deleted segment that started at ZZLJ returns its start
                                    // location to EMPTY, as a finished segment does at stage 2.
                                    if (item.agv_fromaddress.Contains("ZZLJ"))
                                    {
                                        base_ware_location locationFrom = warelocation.FindFirst(f => f.upper_code == item.agv_fromaddress || f.down_code == item.agv_fromaddress);
                                        if (locationFrom != null)
                                        {
                                            locationFrom.location_state = LocationStateEnum.EMPTY.ToString();
                                            warelocation.Update(locationFrom, true);
                                        }
                                    }
                                }
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                for (int i = 0; i < 5; i++)
                                {
                                    Thread.Sleep(300);
                                    if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                    {
                                        break;
                                    }
                                    plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                }
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "分段任务异常确认1", "AGV更新任务状态");
                            }
                            else
                            {
                                // A plain task only changes state here. All location, stock and
                                // MES work is left to stage 4, which requires this ExecutingEnd
                                // state.
                                agvTask.agv_taskstate = AGVTaskStateEnum.ExecutingEnd.ToString();
                                dt_AGVTaskRepository.Update(agvTask, true);
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                for (int i = 0; i < 5; i++)
                                {
                                    Thread.Sleep(300);
                                    if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                    {
                                        break;
                                    }
                                    plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                }
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务终点执行中状态确认1", "AGV更新任务状态");
                            }
                        }
                        else if (4 == taskState)
                        {
                            // Stage 4: a null row is acknowledged and ignored. This is also what a
                            // repeated stage 4 meets after success, because the row is deleted at
                            // the end of this stage.
                            if (agvTask == null)
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号不存在任务列表里，" + taskId + DateTime.Now.ToString() + "任务终点完成状态确认1", "AGV更新任务状态");
                                return;
                            }
                            // Any state other than ExecutingEnd throws. The catch only logs it, so
                            // nothing is acknowledged and the record stays pending.
                            if (agvTask.agv_taskstate != AGVTaskStateEnum.ExecutingEnd.ToString())
                            {
                                throw new Exception("任务状态更改为4终点已完成失败,任务ID:" + agvTask.agv_tasknum + DateTime.Now.ToString() + ",任务状态不是终点执行中!");
                            }

                            // Destination location, matched on upper or down code. Several
                            // branches below set its state or read its id directly, so those
                            // routes need the destination address to match a location.
                            base_ware_location locationFlag = warelocation.FindFirst(f => f.upper_code == agvTask.agv_toaddress || f.down_code == agvTask.agv_toaddress);

                            bill_group_stock bill_Group_Stock = new bill_group_stock();
                            // The branches are tested in order and only the first match runs: the
                            // two address-pair routes, then JR and LJHCX (no action), the GMHX and
                            // HXWLX targets, and finally all other destinations.
                            if (agvTask.agv_fromaddress.Contains("0201") && agvTask.agv_toaddress.Contains("ZZLJ"))
                            {
                                // ZZLJ destinations reached from 0201 are marked OCCUPY. No stock
                                // record or MES call is involved.
                                locationFlag.location_state = LocationStateEnum.OCCUPY.ToString();
                                warelocation.Update(locationFlag, true);

                            }
                            else if (agvTask.agv_toaddress.Contains("JR") || agvTask.agv_toaddress.Contains("LJHCX"))
                            {// JR 叫料操作。跳过

                            }
                            else if (agvTask.agv_fromaddress.Contains("WLX") && agvTask.agv_toaddress.Contains("0101"))
                            {
                                // A 0101 destination reached from WLX becomes EMPTY. MES then
                                // binds "空托盘" with the task number in the barcode position, status
                                // "OK" and 3 as the last argument; an error code above zero
                                // returns before completion.
                                locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                warelocation.Update(locationFlag, true);
                                //绑定托盘条码
                                MESback back = new MESback();
                                back = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, "空托盘", agvTask.agv_tasknum, "OK", 3);
                                if (back.Code > 0)
                                {
                                    var ex = new Exception(back.Message);
                                    return;
                                }
                            }
                            else if (agvTask.agv_toaddress.Contains("GMHX"))// 叫料终点 GMHX_A1；判断库存任务是否删除
                            {
                                // GMHX loads separate their barcodes with ',' rather than ';', and
                                // every entry is sent with the task's own material id. For
                                // example, "A,B" yields two BakingClass entries of the same type.
                                string[] materbarcode = agvTask.agv_materbarcode.Split(",");
                                List<BakingClass> bakingClasses = new List<BakingClass>();
                                for (int i = 0; i < materbarcode.Count(); i++)//垂直烘箱
                                {
                                    BakingClass bakingClass = new BakingClass();
                                    bakingClass.BarCode = materbarcode[i];
                                    bakingClass.MaterialType = agvTask.agv_materielid;

                                    bakingClasses.Add(bakingClass);
                                    WriteLog.Info("烘烤").Write("materials" + bakingClasses[i].BarCode + "\t" + bakingClasses[i].MaterialType + "\t" + bakingClass.BarCode + "\t" + bakingClass.MaterialType + DateTime.Now.ToString(), "烘烤物料条码");
                                }
                                // The whole list is bound in one MES call. An error code above
                                // zero returns before history, deletion and acknowledgement, so
                                // the task stays ExecutingEnd and a later call handles the record
                                // again.
                                var mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, bakingClasses);
                                if (mESback.Code > 0)
                                {
                                    var ex = new Exception(mESback.Message);
                                    return;
                                }
                            }
                            else if (agvTask.agv_toaddress.Contains("HXWLX"))// 叫料终点 水平烘箱
                            {
                                //新增分品次物料条码处理
                                if (agvTask.agv_fromaddress.Contains("KPHLX") == true)
                                {
                                    // From KPHLX the barcode field is a JSON array of BakingClass
                                    // objects, which is passed to MES as parsed.
                                    List<BakingClass> materialCode = WebApiHelper.ParseFromJson<List<BakingClass>>(agvTask.agv_materbarcode);
                                    var mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, materialCode);
                                    if (mESback.Code > 0)
                                    {
                                        var ex = new Exception(mESback.Message);
                                        return;
                                    }
                                }
                                else
                                {
                                    // Otherwise each ';'-separated barcode takes its MaterialType
                                    // from its newest stock record. Each barcode therefore needs a
                                    // record here; a missing one raises an exception that the
                                    // catch logs, leaving the task pending.
                                    string[] materbarcode = agvTask.agv_materbarcode.Split(";");
                                    List<BakingClass> bakingClasses = new List<BakingClass>();
                                    for (int i = 0; i < materbarcode.Count(); i++)
                                    {
                                        BakingClass bakingClass = new BakingClass();
                                        bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == materbarcode[i]).OrderByDescending(f => f.created_time).FirstOrDefault();
                                        bakingClass.BarCode = materbarcode[i];
                                        bakingClass.MaterialType = bill_Group_Stock.MaterialType;
                                        bakingClasses.Add(bakingClass);
                                        WriteLog.Info("烘烤").Write("materials" + bakingClasses[i].BarCode + "\t" + bakingClasses[i].MaterialType + "\t" + bakingClass.BarCode + "\t" + bakingClass.MaterialType + DateTime.Now.ToString(), "烘烤物料条码");
                                    }
                                    var mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, bakingClasses);
                                    // Here a MES error is thrown rather than returned. The catch
                                    // logs it and, as with a return, no acknowledgement is
                                    // written.
                                    if (mESback.Code > 0)
                                    {
                                        throw new Exception(mESback.Message);
                                    }

                                    //删除库存
                                    WebResponseContent webResponseContent = new WebResponseContent();
                                    if (group_StockRepository.DbContextBeginTransaction(() =>
                                    {
                                        return webResponseContent.OK();
                                    }).Status == false)
                                    {
                                        throw new Exception("删除库存不成功");
                                    }
                                }
                            }
                            else //物料终点位置
                            {
                                // Remaining destinations carry one barcode. Its newest stock
                                // record, or null, drives every step that follows.
                                bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == agvTask.agv_materbarcode).OrderByDescending(f => f.created_time).FirstOrDefault();
                                // JJK and 0101 destinations need an existing stock record whose
                                // status is not "nou". A "nou" record takes the seventh
                                // '*'-separated barcode field as its status and is saved. For
                                // example, "p0*p1*p2*p3*p4*p5*OK" gives "OK". The exception then
                                // leaves the task in ExecutingEnd, so a later report passes this
                                // check.
                                if (agvTask.agv_toaddress.Contains("JJK") || agvTask.agv_toaddress.Contains("0101"))
                                {
                                    if (bill_Group_Stock == null || bill_Group_Stock.MaterialStatus == "nou")
                                    {
                                        WriteLog.Info("入库库存数据错误").Write(bill_Group_Stock.MaterialStatus+"\t"+ bill_Group_Stock.BarCode+"\t"+taskId, "入库库存数据错误");
                                        bill_Group_Stock.MaterialStatus = agvTask.agv_materbarcode.Split('*')[6];
                                        group_StockRepository.Update(bill_Group_Stock, true);
                                        throw new Exception("库存数据不对");
                                    }
                                }
                                // General destinations are those that are not SB, JJK or a WLX
                                // target and do not come from WLX. The load's stock is created or
                                // moved onto the destination location, which is then marked EMPTY.
                                if (!agvTask.agv_toaddress.Contains("SB") && !agvTask.agv_fromaddress.Contains("WLX") && !agvTask.agv_toaddress.Contains("JJK") && !agvTask.agv_toaddress.Contains("WLX"))
                                {
                                    if (bill_Group_Stock == null )
                                    {
                                        
                                            // A load with no stock record gets a new record with
                                            // status "nou" and blank TB, FQ, GY and QX statuses.
                                            // It also gets first_tb 0, the destination's id, and
                                            // WCS as creator and updater.
                                            var bill_add = new bill_group_stock
                                            {
                                                BarCode = agvTask.agv_materbarcode,
                                                MaterialType = agvTask.agv_materielid,
                                                MaterialStatus = "nou",
                                                first_tb = 0,//烧结50小时计时。定义变量读取当前入起烘箱的时间
                                                location_id = locationFlag.id,
                                                TB_Status = "",
                                                FQ_Status = "",
                                                GY_Status = "",
                                                QX_Status = "",
                                                created_time = DateTime.Now,
                                                created_user = "WCS",
                                                updated_time = DateTime.Now,
                                                updated_user = "WCS"
                                            };
                                        group_StockRepository.Add(bill_add,true);
                                        bill_Group_Stock = bill_add;
                                    }
                                    else
                                    {
                                        // An existing record coming from JJK has its TB, FQ, GY
                                        // and QX statuses blanked. In every case the record is
                                        // relinked to the destination and both timestamps are
                                        // renewed, which also keeps it the newest match for later
                                        // created_time lookups.
                                        if (agvTask.agv_fromaddress.Contains("JJK"))
                                        {
                                            bill_Group_Stock.TB_Status = "";
                                            bill_Group_Stock.FQ_Status = "";
                                            bill_Group_Stock.GY_Status = "";
                                            bill_Group_Stock.QX_Status = "";
                                        }
                                        bill_Group_Stock.location_id = locationFlag.id;
                                        bill_Group_Stock.created_time = DateTime.Now;
                                        bill_Group_Stock.updated_time = DateTime.Now;

                                        group_StockRepository.Update(bill_Group_Stock, true);
                                    }
                                    locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                    warelocation.Update(locationFlag, true);

                                    #region
                                    // At HCJ, CBJ and ZZLJ destinations the destination's station
                                    // signal is set to 1, unless the load came from an SB address.
                                    // OnStation is used for "OK" stock and NGStation otherwise, so
                                    // a record just created with "nou" sets NGStation.
                                    if (agvTask.agv_toaddress.Contains("HCJ") || agvTask.agv_toaddress.Contains("CBJ") || agvTask.agv_toaddress.Contains("ZZLJ"))
                                    {
                                        //输送线托盘扫码解绑
                                        if (agvTask.agv_fromaddress.Contains("SB")==false)
                                        {
                                            if (bill_Group_Stock.MaterialStatus == "OK")
                                            {
                                                plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_toaddress, 1);
                                            }
                                            else
                                            {
                                                plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_toaddress, 1);
                                            }
                                        }
                                        
                                        // TBHCJ also matches the HCJ test above. For it the stock
                                        // record is deleted after the signal is written, and the
                                        // in-memory record still supplies the MES binding below.
                                        if(agvTask.agv_toaddress.Contains("TBHCJ"))
                                        {
                                            group_StockRepository.Delete(bill_Group_Stock, true);
                                        }
                                    }
                                    #endregion

                                    // Only destination addresses shorter than 12 characters are
                                    // bound in MES, using the stock's type, barcode and status
                                    // with 3 as the last argument. An error code above zero
                                    // returns before history, deletion and acknowledgement.
                                    if (agvTask.agv_toaddress.Length < 12)
                                    {
                                        //输送线托盘绑定
                                        MESback back = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 3);
                                        if (back.Code > 0)
                                        {
                                            var ex = new Exception(back.Message);
                                            return;
                                        }
                                    }
                                }
                                #region 设备低温和常温毛刷机交互
                                else if(agvTask.agv_toaddress.Contains("SB"))
                                {
                                    // SB destinations clear both station signals at the source
                                    // address to 0 through this method's client. The batch number
                                    // is the text before the first '*' of the barcode. It is
                                    // written through whichever client in WCSService.Clients owns
                                    // a device whose code equals the destination address.
                                    plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_fromaddress, 0);
                                    plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_fromaddress, 0);
                                    if(agvTask.agv_toaddress.Contains("TBSB"))
                                    {
                                       // The TBSB batch field is sent as a fixed 100-character
                                       // string: the batch number fills the start and the rest
                                       // stays '\0'. The batch number must therefore fit in 100
                                       // characters.
                                       char[] data = new char[100];
                                        string batchno = agvTask.agv_materbarcode.Split('*')[0];
                                        for (int k = 0; k < batchno.Length; k++)
                                        {
                                            data[k] = batchno[k];
                                        }
                                        var resultTBSB_Batchno = WCSService.Clients.Find(p => p.MyDevices.Exists(p => p.DeviceCode == agvTask.agv_toaddress)).WriteValue(ConveyorLineInfoDBName.TBSB_BatchNo_W.ToString(), agvTask.agv_toaddress, new string(data));
                                        WriteLog.Info("W_TBSB_BatchNo").Write("W_TBSB_BatchNo" + agvTask.agv_tasknum + "\t" + agvTask.agv_toaddress + "\t" + batchno + DateTime.Now.ToString(), "W_TBSB_BatchNo");
                                    }
                                    else if(agvTask.agv_toaddress.Contains("GYSB"))
                                    {
                                        // GYSB and FTSB fields are first written with a run of
                                        // spaces and then with the batch number, both through the
                                        // client that owns the destination device.
                                        var plcclient = WCSService.Clients.Find(p => p.MyDevices.Exists(p => p.DeviceCode == agvTask.agv_toaddress));
                                        plcclient.WriteValue(ConveyorLineInfoDBName.GYSB_BatchNo_W.ToString(), agvTask.agv_toaddress, "                    ");
                                        string batchno = agvTask.agv_materbarcode.Split('*')[0];
                                        plcclient.WriteValue(ConveyorLineInfoDBName.GYSB_BatchNo_W.ToString(), agvTask.agv_toaddress, batchno);
                                        WriteLog.Info("W_GYSB_BatchNo").Write("W_GYSB_BatchNo" + agvTask.agv_tasknum + "\t" + agvTask.agv_toaddress + "\t" + batchno + DateTime.Now.ToString(), "W_GYSB_BatchNo");

                                    }
                                    else if(agvTask.agv_toaddress.Contains("FTSB"))
                                    {
                                        var plcclient = WCSService.Clients.Find(p => p.MyDevices.Exists(p => p.DeviceCode == agvTask.agv_toaddress));
                                        plcclient.WriteValue(ConveyorLineInfoDBName.FTSB_BatchNo_W.ToString(), agvTask.agv_toaddress, "                    ");
                                        string batchno = agvTask.agv_materbarcode.Split('*')[0];
                                        plcclient.WriteValue(ConveyorLineInfoDBName.FTSB_BatchNo_W.ToString(), agvTask.agv_toaddress, batchno);
                                        WriteLog.Info("W_FQSB_BatchNo").Write("W_FQSB_BatchNo" + agvTask.agv_tasknum + "\t" + agvTask.agv_toaddress + "\t" + batchno + DateTime.Now.ToString(), "W_FQSB_BatchNo");

                                    }
                                    // The stock record of a load delivered to an SB address is
                                    // deleted after the writes.
                                    group_StockRepository.Delete(bill_Group_Stock, true);
                                }
                                #endregion
                                else if (agvTask.agv_toaddress.Contains("WLX001"))
                                {
                                    // WLX001 deliveries append the barcode and a ';' to numtype of
                                    // task-number row 1 when agv_code contains '正', and to row 2
                                    // otherwise. For example, numtype "A;" with barcode "B"
                                    // becomes "A;B;". No location or MES change is made.
                                    if (agvTask.agv_code.Contains("正"))
                                    {
                                        var dt_task = dt_Task_NumberRepository.FindFirst(v => v.taskno == 1);
                                        dt_task.numtype = dt_task.numtype + agvTask.agv_materbarcode + ";"; //附加上 托盘上 正极
                                        dt_Task_NumberRepository.Update(dt_task, true);
                                        WriteLog.Info("正极烘箱保存条码").Write($"{dt_task.numtype}\t{DateTime.Now.ToString()}", "正极烘箱保存条码");
                                    }
                                    else
                                    {
                                        var dt_task = dt_Task_NumberRepository.FindFirst(v => v.taskno == 2);
                                        dt_task.numtype = dt_task.numtype + agvTask.agv_materbarcode + ";";
                                        dt_Task_NumberRepository.Update(dt_task, true);
                                        WriteLog.Info("负极烘箱保存条码").Write($"{dt_task.numtype}\t{DateTime.Now.ToString()}", "负极烘箱保存条码");
                                    }
                                }
                                else if (agvTask.agv_toaddress.Contains("JJK"))
                                {
                                    // The JJK check above has already stopped the call unless a
                                    // non-"nou" stock record exists. The destination becomes
                                    // EMPTY, and its station signal is cleared to 0 by status. MES
                                    // then binds with 1 for an address containing 'Z' or 2 for
                                    // 'F'; an error code above zero returns before completion.
                                    locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                    warelocation.Update(locationFlag, true);
                                    //清料
                                    if (bill_Group_Stock.MaterialStatus == "OK")
                                    {
                                        plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_toaddress, 0);
                                    }
                                    else
                                    {
                                        plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_toaddress, 0);
                                    }
                                    if (agvTask.agv_toaddress.Contains("Z"))
                                    {
                                        if (MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 1).Code > 0)
                                        {
                                            return;
                                        }
                                    }
                                    else if (agvTask.agv_toaddress.Contains("F"))
                                    {
                                        if (MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 2).Code > 0)
                                        {
                                            return;
                                        }

                                    }
                                }
                            }
                            // The task goes to history as Finshed and its row is deleted before
                            // the acknowledgement, so a repeated stage 4 report finds no row.
                            dt_AGVTask_HisRepository.AddTaskHistory(agvTask, OperateType.Finshed.ToString());
                            dt_AGVTaskRepository.Delete(agvTask, true);
                            plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            for (int i = 0; i < 5; i++)
                            {
                                Thread.Sleep(300);
                                if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                {
                                    break;
                                }
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            }
                            WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务终点完成状态确认1", "AGV更新任务状态");
                        }
                        else if (5 == taskState)
                        {
                            // Stage 5, cancellation: a null row is acknowledged and ignored.
                            if (agvTask == null)
                            {
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                                WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号,当前任务号不存在任务列表里，" + taskId + DateTime.Now.ToString() + "任务取消状态确认1", "AGV更新任务状态");
                                return;
                            }
                            // A task cancelled while Executing is requeued. A copy with a fresh
                            // Guid, state Create and a new number is added, and the cancelled row
                            // is still recorded and deleted at the end of this stage.
                            if (agvTask.agv_taskstate == AGVTaskStateEnum.Executing.ToString())
                            {     // 起点三次任务号不变:任务取消后，再重复交换任务号请求AGV返回新任务号

                                dt_agvtask tasknum = new dt_agvtask
                                {
                                    agv_id = Guid.NewGuid(),
                                    //新任务号点位和取消的一致
                                    agv_barcode = agvTask.agv_barcode,
                                    agv_code = agvTask.agv_code,
                                    agv_createtime = DateTime.Now,
                                    agv_fromaddress = agvTask.agv_fromaddress,
                                    agv_grade = agvTask.agv_grade,
                                    agv_materbarcode = agvTask.agv_materbarcode,
                                    agv_materielid = agvTask.agv_materielid,
                                    agv_qty = agvTask.agv_qty,
                                    agv_remark = agvTask.agv_remark,
                                    agv_taskstate = AGVTaskStateEnum.Create.ToString(),
                                    agv_tasktype = agvTask.agv_tasktype,
                                    agv_toaddress = agvTask.agv_toaddress,
                                    agv_userid = agvTask.agv_userid,
                                    agv_worktype = agvTask.agv_worktype
                                };
                                
                                if (tasknum.agv_fromaddress.Contains("JJK") && tasknum.agv_toaddress.Contains("TBHCJ"))
                                {
                                    // The new number is "KH-" plus the next value from
                                    // GetTaskNumber. A JJK to TBHCJ route also keeps the last two
                                    // characters of the old number, so an old number ending in
                                    // "07" gives "KH-<next>07". This needs an old number of at
                                    // least two characters.
                                    tasknum.agv_tasknum = "KH-" + _dttask_numberservice.GetTaskNumber(dt_Task_NumberRepository, 1) + agvTask.agv_tasknum.Substring(agvTask.agv_tasknum.Length-2,2);
                                }
                                else
                                {
                                    tasknum.agv_tasknum = "KH-" + _dttask_numberservice.GetTaskNumber(dt_Task_NumberRepository, 1);
                                }
                                dt_AGVTaskRepository.Add(tasknum, true);
                            }
                            else if (agvTask.agv_taskstate== AGVTaskStateEnum.FinishedStart.ToString()|| agvTask.agv_taskstate == AGVTaskStateEnum.ExecutingEnd.ToString()|| agvTask.agv_taskstate == AGVTaskStateEnum.FinishedEnd.ToString())
                            {
                                // A task cancelled in FinishedStart, ExecutingEnd or FinishedEnd
                                // is closed out as delivered. The source becomes UsedFree, and the
                                // destination branches follow stage 4 except where noted below.
                                base_ware_location locationFrom = warelocation.FindFirst(f => f.upper_code == agvTask.agv_fromaddress || f.down_code == agvTask.agv_fromaddress);
                                if (locationFrom != null)
                                {
                                    locationFrom.location_state = LocationStateEnum.UsedFree.ToString();
                                    warelocation.Update(locationFrom, true);
                                }
                                
                                base_ware_location locationFlag = warelocation.FindFirst(f => f.upper_code == agvTask.agv_toaddress || f.down_code == agvTask.agv_toaddress);
                                bill_group_stock bill_Group_Stock = new bill_group_stock();
                                if (agvTask.agv_fromaddress.Contains("0201") && agvTask.agv_toaddress.Contains("ZZLJ"))
                                {
                                    locationFlag.location_state = LocationStateEnum.OCCUPY.ToString();
                                    warelocation.Update(locationFlag, true);

                                }
                                else if (agvTask.agv_fromaddress.Contains("WLX") && agvTask.agv_toaddress.Contains("0101"))
                                {
                                    locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                    warelocation.Update(locationFlag, true);

                                    //绑定托盘条码
                                    MESback back = new MESback();
                                    back = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, "空托盘", agvTask.agv_tasknum, "OK", 3);
                                    if (back.Code > 0)
                                    {
                                        var ex = new Exception(back.Message);
                                        return;
                                    }
                                }
                                else if (agvTask.agv_toaddress.Contains("JR"))  // 叫料 FBT终点AJ_LM1_FBT_P1
                                {
                                    // At JR destinations the argument-4 MES move with agv_qty is
                                    // sent only if the task was in FinishedStart and its row has
                                    // agv_remark "true"; an error returns before completion.
                                    if (agvTask.agv_taskstate == AGVTaskStateEnum.FinishedStart.ToString())
                                    {
                                        dt_agvtask task = dt_AGVTaskRepository.FindFirst(f=>f.agv_remark == "true" && f.agv_tasknum == taskId);
                                        if (task != null)
                                        {
                                            MESback back = new MESback();
                                            back = MESAPIInvoke.OutStockMaterMove(agvTask.agv_fromaddress, agvTask.agv_materielid, 4, Convert.ToInt32(task.agv_qty));
                                            if (back.Code > 0)
                                            {
                                                var ex = new Exception(back.Message);
                                                return;
                                            }
                                        }
                                    }
                                }
                                else if (agvTask.agv_toaddress.Contains("LJHCX"))// 烘孔物料 LM1回孔线
                                {

                                }
                                else if (agvTask.agv_toaddress.Contains("HXWLX"))
                                {
                                    //新增分品次物料条码绑定   需要先将物料出库绑定后再回传MES完成烘烤
                                    if (agvTask.agv_fromaddress.Contains("KPHLX") == true)
                                    {
                                        // Same HXWLX handling as stage 4: a JSON barcode list from
                                        // KPHLX, otherwise ';'-separated barcodes typed from their
                                        // stock records.
                                        List<BakingClass> materialCode = WebApiHelper.ParseFromJson<List<BakingClass>>(agvTask.agv_materbarcode);
                                        var mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, materialCode);
                                        if (mESback.Code > 0)
                                        {
                                            var ex = new Exception(mESback.Message);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        string[] materbarcode = agvTask.agv_materbarcode.Split(";");
                                        List<BakingClass> bakingClasses = new List<BakingClass>();
                                        for (int i = 0; i < materbarcode.Count(); i++)
                                        {
                                            BakingClass bakingClass = new BakingClass();
                                            bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == materbarcode[i]).OrderByDescending(f => f.created_time).FirstOrDefault();
                                            bakingClass.BarCode = materbarcode[i];
                                            bakingClass.MaterialType = bill_Group_Stock.MaterialType;
                                            bakingClasses.Add(bakingClass);
                                            WriteLog.Info("烘烤").Write("materials" + bakingClasses[i].BarCode + "\t" + bakingClasses[i].MaterialType + "\t" + bakingClass.BarCode + "\t" + bakingClass.MaterialType + DateTime.Now.ToString(), "烘烤物料条码");
                                        }
                                        var mESback = MESAPIInvoke.BakingFeedingBinding(agvTask.agv_toaddress, bakingClasses);
                                        if (mESback.Code > 0)
                                        {
                                            throw new Exception(mESback.Message);
                                        }

                                        //删除库存
                                        WebResponseContent webResponseContent = new WebResponseContent();
                                        if (group_StockRepository.DbContextBeginTransaction(() =>
                                        {
                                            return webResponseContent.OK();
                                        }).Status == false)
                                        {
                                            throw new Exception("删除库存不成功");
                                        }
                                    }
                                }
                                else
                                {
                                    // Unlike stage 4, JJK and 0101 destinations get no existence
                                    // or "nou" check, and TBHCJ stock is not deleted. The stock,
                                    // location, signal and MES steps are otherwise the same.
                                    bill_Group_Stock = group_StockRepository.Find(f => f.BarCode == agvTask.agv_materbarcode).OrderByDescending(f => f.created_time).FirstOrDefault();
                                    if (!agvTask.agv_toaddress.Contains("SB") && !agvTask.agv_fromaddress.Contains("WLX") && !agvTask.agv_toaddress.Contains("JJK") && !agvTask.agv_toaddress.Contains("WLX"))
                                    {
                                        if (bill_Group_Stock == null)
                                        {

                                            var bill_add = new bill_group_stock
                                            {
                                                BarCode = agvTask.agv_materbarcode,
                                                MaterialType = agvTask.agv_materielid,
                                                MaterialStatus = "nou",
                                                first_tb = 0,//烧结50小时计时。定义变量读取当前入起烘箱的时间
                                                location_id = locationFlag.id,
                                                TB_Status = "",
                                                FQ_Status = "",
                                                GY_Status = "",
                                                QX_Status = "",
                                                created_time = DateTime.Now,
                                                created_user = "WCS",
                                                updated_time = DateTime.Now,
                                                updated_user = "WCS"
                                            };
                                            group_StockRepository.Add(bill_add, true);
                                            bill_Group_Stock = bill_add;
                                        }
                                        else
                                        {
                                            if (agvTask.agv_fromaddress.Contains("JJK"))
                                            {
                                                bill_Group_Stock.TB_Status = "";
                                                bill_Group_Stock.FQ_Status = "";
                                                bill_Group_Stock.GY_Status = "";
                                                bill_Group_Stock.QX_Status = "";
                                            }
                                            bill_Group_Stock.location_id = locationFlag.id;
                                            bill_Group_Stock.created_time = DateTime.Now;
                                            bill_Group_Stock.updated_time = DateTime.Now;

                                            group_StockRepository.Update(bill_Group_Stock, true);
                                        }
                                        locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                        warelocation.Update(locationFlag, true);

                                        #region
                                        if (agvTask.agv_toaddress.Contains("HCJ") || agvTask.agv_toaddress.Contains("CBJ") || agvTask.agv_toaddress.Contains("ZZLJ"))
                                        {
                                            //输送线托盘扫码解绑
                                            if (agvTask.agv_fromaddress.Contains("SB") == false)
                                            {
                                                if (bill_Group_Stock.MaterialStatus == "OK")
                                                {
                                                    plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_toaddress, 1);
                                                }
                                                else
                                                {
                                                    plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_toaddress, 1);
                                                }
                                            }                                            
                                        }
                                        #endregion

                                        if (agvTask.agv_toaddress.Length < 12)
                                        {
                                            //输送线托盘绑定
                                            MESback back = MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 3);
                                            if (back.Code > 0)
                                            {
                                                var ex = new Exception(back.Message);
                                                return;
                                            }
                                        }
                                    }
                                    #region 设备低温和常温毛刷机交互
                                    else if (agvTask.agv_toaddress.Contains("SB"))
                                    {
                                        // SB destinations here only clear the source's station
                                        // signals and delete the stock record; no batch number is
                                        // written.
                                        plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_fromaddress, 0);
                                        plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_fromaddress, 0);
                                        
                                         group_StockRepository.Delete(bill_Group_Stock, true);
                                    }
                                    #endregion
                                    else if (agvTask.agv_toaddress.Contains("WLX001"))
                                    {
                                        // Same WLX001 barcode append as stage 4, without the log
                                        // entry.
                                        if (agvTask.agv_code.Contains("正"))
                                        {
                                            var dt_task = dt_Task_NumberRepository.FindFirst(v => v.taskno == 1);
                                            dt_task.numtype = dt_task.numtype + agvTask.agv_materbarcode + ";"; //附加上 托盘上 正极
                                            dt_Task_NumberRepository.Update(dt_task, true);
                                        }
                                        else
                                        {
                                            var dt_task = dt_Task_NumberRepository.FindFirst(v => v.taskno == 2);
                                            dt_task.numtype = dt_task.numtype + agvTask.agv_materbarcode + ";";
                                            dt_Task_NumberRepository.Update(dt_task, true);
                                        }
                                    }
                                    else if (agvTask.agv_toaddress.Contains("JJK"))
                                    {
                                        // Same JJK handling as stage 4: the destination becomes
                                        // EMPTY, the station signal is cleared by stock status,
                                        // and MES binds with 1 for 'Z' or 2 for 'F'.
                                        locationFlag.location_state = LocationStateEnum.EMPTY.ToString();
                                        warelocation.Update(locationFlag, true);
                                        //清料
                                        if (bill_Group_Stock.MaterialStatus == "OK")
                                        {
                                            plcClient.WriteValue(ConveyorLineInfoDBName.OnStation.ToString(), agvTask.agv_toaddress, 0);
                                        }
                                        else
                                        {
                                            plcClient.WriteValue(ConveyorLineInfoDBName.NGStation.ToString(), agvTask.agv_toaddress, 0);
                                        }
                                        if (agvTask.agv_toaddress.Contains("Z"))
                                        {
                                            if (MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 1).Code > 0)
                                            {
                                                return;
                                            }
                                        }
                                        else if (agvTask.agv_toaddress.Contains("F"))
                                        {
                                            if (MESAPIInvoke.InStockMaterBind(agvTask.agv_toaddress, bill_Group_Stock.MaterialType, bill_Group_Stock.BarCode, bill_Group_Stock.MaterialStatus, 2).Code > 0)
                                            {
                                                return;
                                            }

                                        }
                                    }
                                }
                            }
                            // Every handled cancellation is recorded in history as Create, not
                            // Finshed, whichever branch ran. A task in a state not listed above
                            // comes straight here.
                            dt_AGVTask_HisRepository.AddTaskHistory(agvTask, OperateType.Create.ToString());
                            plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            for (int i = 0; i < 5; i++)
                            {
                                Thread.Sleep(300);
                                if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 1)
                                {
                                    break;
                                }
                                plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 1);
                            }
                            WriteLog.Info("AGV更新任务状态").Write("WCS写入AGV任务号" + taskId + DateTime.Now.ToString() + "任务异常状态确认1", "AGV更新任务状态");
                            // The cancelled row is deleted only after the acknowledgement loop and
                            // the log entry. A replacement added for an Executing task stays in
                            // the table.
                            dt_AGVTaskRepository.Delete(agvTask, true);
                        }
                    }
                    // This is the second half of the handshake, judged on the flags read at the
                    // start. Once execute has dropped while DataOver is still 1, DataOver is reset
                    // to 0 and confirmed with the same five-try, 300 ms loop. It never runs in the
                    // call that wrote the acknowledgement, because that call saw execute = 1.
                    if (execute == 0 && dataOver == 1)
                    {
                        plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 0);

                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(300);
                            if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.FeedBackAGV_DataOver.ToString())) == 0)
                            {
                                break;
                            }
                            plcClient.WriteValue(TaskDBName.FeedBackAGV_DataOver.ToString(), 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the body is logged with its message and time and then
                    // swallowed. No DataOver write happens for that round.
                    WriteLog.Info("AGV更新任务状态").Write("WCS接收AGV任务反馈异常" + ex.Message.ToString() + DateTime.Now.ToString(), "AGV更新任务状态");
                }
                finally
                {
                    // Releases the reentry flag on every exit path so the next call can run.
                    Interlocked.Exchange(ref _readUpdateAGVTaskSignalso, 0);
                }
            }
        }
    }
}
