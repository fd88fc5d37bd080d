/*
 * Polls two lift drawer signals on one PLC client. For each signal that is raised, it takes the
 * first two barcodes from a semicolon-separated queue kept in a task-number row and turns them
 * into one outbound AGV task. A static flag set through Interlocked stops runs from overlapping.
 * The first lift's section jumps to the label below instead of returning, so the second lift is
 * still checked; the second section returns. Every exception is logged and ends the run, and the
 * flag is cleared in finally.
 */
using Quartz;
using System;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;


namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {
        /// <summary>
        /// Called on every poll. Both lift sections follow the same steps, differing only in pickup
        /// address, queue row (taskno 1 or 2) and log text.
        /// </summary>
        public static void Z_TSJ_DownTask()
        {
            // Exchange sets the flag to 1 and returns its old value, so a call that overlaps a run
            // still in progress sees 1 and leaves at once. Because this return sits outside the
            // try, it does not reset the flag that the running call owns.
            if (Interlocked.Exchange(ref _readZTSJSignalso, 1) != 0)
            {
                return;
            }
            try
            {
                // All repositories share this one context, so every lookup and save in a run goes
                // through it.
                DORDEBEX_Core.EFDbContext.VOLContext db = new DORDEBEX_Core.EFDbContext.VOLContext();
                Idt_task_numberRepository dt_task_numberRepository = new DORDEBEX_Services.Repositories.dt_task_numberRepository(db);
                dt_task_numberService dt_Task_NumberServices = new dt_task_numberService(dt_task_numberRepository);
                base_ware_locationRepository base_ware_LocationRepository = new base_ware_locationRepository(db);
                base_routing_tableRepository base_routing_TableRepository = new base_routing_tableRepository(db);
                bill_pda_groupdiskRepository bill_pda_TayPanRepository = new bill_pda_groupdiskRepository(db);
                Idt_agvtaskRepository dt_AgvTaskRepository = new dt_agvtaskRepository(db);
                Ibill_group_stockRepository bill_stockRepository = new bill_group_stockRepository(db);
                // With no client of this name there is nothing to read. The return still passes
                // through finally, which clears the flag.
                var equipment = WCSService.Clients.Find(v => v.PLCName == "正极提升机");
                if (equipment == null)
                {
                    return;
                }
                // ReadValue is converted with ToString, and bool.Parse below accepts only "True"
                // or "False" in any case. Any other value throws and is logged by the catch, so
                // neither lift is handled on that poll.
                string ZTSJdrawer = equipment.ReadValue(ConveyorLineInfoDBName.ZTSJdrawer.ToString(), equipment.PLCDescroption).ToString();
                string ZTSJdrawer1 = equipment.ReadValue(ConveyorLineInfoDBName.FTSJdrawer.ToString(), equipment.PLCDescroption).ToString();
                DORDEBEX_Common.Tools.WriteLog.Info("提升机请求").Write("Z_TSJ_DownTask,正极：" + ZTSJdrawer + "负极：" + ZTSJdrawer1 + DateTime.Now, "提升机请求");
                if (bool.Parse(ZTSJdrawer))
                {
                    string barcode = "";
                    string fromAdd = "ZJXL-WLX002";
                    // Only one open task may start from this pickup address. While one exists, this
                    // lift is skipped and the anode lift is checked.
                    var tasklist = dt_AgvTaskRepository.FindFirst(v => v.agv_fromaddress == fromAdd);
                    if (tasklist != null)
                    {
                        goto Anode;
                    }
                    // Row taskno 1 holds this lift's barcode queue and row taskno 2 holds the
                    // second lift's. If the row is missing, the dereference below throws and the
                    // whole run ends in the catch.
                    var taskNumberinfo = dt_task_numberRepository.FindFirst(v => v.taskno == 1);
                    string[] BarCodelist = taskNumberinfo.numtype.Split(";");
                    // With two or fewer entries, both must be non-empty. An empty queue, or one with
                    // no ";", gives one entry and waits for more.
                    if (BarCodelist.Length <= 2)
                    {
                        // A full pair, such as "A;B", falls through to task creation.
                        if (BarCodelist.Length == 2 && !string.IsNullOrEmpty(BarCodelist[1]) && !string.IsNullOrEmpty(BarCodelist[0]))
                        {

                        }
                        else
                        {
                            if (BarCodelist.Length == 2 && string.IsNullOrEmpty(BarCodelist[0]))
                            {
                                // The queue here looks like ";B", and dropping its first character
                                // leaves "B". On a later poll "B" splits into one entry and keeps
                                // waiting, while "A;" (second entry empty) is left unchanged.
                                taskNumberinfo.numtype = taskNumberinfo.numtype.Substring(1, taskNumberinfo.numtype.Length - 1);
                                dt_task_numberRepository.Update(taskNumberinfo, true);
                            }
                            goto Anode;
                        }
                    }
                    // Contains is a substring test on the stored "first;second" pair, so a barcode
                    // already in either slot of an existing task matches.
                    var agvbarcodetask = dt_AgvTaskRepository.FindFirst(f => f.agv_materbarcode.Contains(BarCodelist[0]));
                    if (agvbarcodetask != null)
                    {
                        // Throwing here skips the second lift's section as well, because control
                        // goes straight to the catch.
                        throw new Exception(string.Format("提升机有下料请求，但当前条码已经存在任务{0}", BarCodelist[0]));
                    }
                    // The stock row supplies both the material id and the destination (Remark1) of
                    // the new task.
                    var stock = bill_stockRepository.FindFirst(v => v.BarCode == BarCodelist[0]);
                    if (stock == null)
                    {
                        DORDEBEX_Common.Tools.WriteLog.Info("Z_TSJ_DownTask").Write("提升机有下料请求，但请求条码未查询到库存信息，条码是" + BarCodelist[0] + DateTime.Now, "Z_TSJ_DownTask");
                        goto Anode;
                    }
                    // Worked example: a queue of "A;B;C;D;" splits into A, B, C, D and an empty
                    // entry. The pair becomes "A;B" and the loop rebuilds the rest as "C;D;",
                    // dropping empty entries, so the stored queue always ends with ";" when
                    // non-empty.
                    string materbarcode = BarCodelist[0] + ";" + BarCodelist[1];
                    DORDEBEX_Common.Tools.WriteLog.Info("正极提升机下料时的两个烘箱条码").Write(materbarcode + "\t" + DateTime.Now, "正极提升机下料时的两个烘箱条码");
                    for (int i = 2; i < BarCodelist.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(BarCodelist[i]))
                        {
                            barcode = barcode + BarCodelist[i] + ";";
                        }
                    }
                    // The shortened queue is saved with its own call before the task row is added
                    // below.
                    taskNumberinfo.numtype = barcode;
                    dt_task_numberRepository.Update(taskNumberinfo, true);
                    // The task number comes from the task-number service with the prefix "KH-".
                    // Task state starts at Create.
                    dt_agvtask dt_AgvTask = new dt_agvtask
                    {
                        agv_materbarcode = materbarcode,
                        agv_barcode = "",
                        agv_code = "负极2号AGV",
                        agv_createtime = DateTime.Now,
                        agv_fromaddress = fromAdd,
                        agv_grade = 1,
                        agv_materielid = stock.BarCode,
                        agv_qty = 1,
                        agv_tasknum = "KH-" + dt_Task_NumberServices.GetTaskNumber(dt_task_numberRepository, 1),
                        agv_taskstate = AgvTaskState.Create.ToString(),
                        agv_tasktype = TaskType.TaskType_Outbound.ToString(),
                        agv_toaddress = stock.Remark1,
                        agv_userid = "WCS",
                        agv_worktype = 1,
                    };
                    // Once a task with this pickup address is saved, the check near the top skips
                    // this lift on later polls until that task no longer matches.
                    dt_AgvTaskRepository.Add(dt_AgvTask, true);

                    DORDEBEX_Common.Tools.WriteLog.Info("Z_TSJ_DownTask").Write("Z_TSJ_DownTask" + dt_AgvTask.agv_tasknum + DateTime.Now, "Z_TSJ_DownTask");

                }
            Anode:
                // A cathode lift that is skipped above comes here, so the anode lift is checked on
                // every poll.
                if (bool.Parse(ZTSJdrawer1))
                {
                    string barcode = "";
                    string fromAdd = "FJXL-WLX002";
                    // Same single-open-task rule for this pickup address. A return fits here
                    // because nothing follows this section.
                    var tasklist = dt_AgvTaskRepository.FindFirst(v => v.agv_fromaddress == fromAdd);
                    if (tasklist != null)
                    {
                        return;
                    }
                    // Queue row for this lift. The same pair rules apply: two non-empty entries
                    // proceed, a leading empty entry is trimmed, and anything else waits.
                    var taskNumber = dt_task_numberRepository.FindFirst(v => v.taskno == 2);
                    string[] BarCodelist = taskNumber.numtype.Split(";");
                    if (BarCodelist.Length <= 2)
                    {
                        if (BarCodelist.Length == 2 && !string.IsNullOrEmpty(BarCodelist[1]) && !string.IsNullOrEmpty(BarCodelist[0]))
                        {

                        }
                        else
                        {
                            if (BarCodelist.Length == 2 && string.IsNullOrEmpty(BarCodelist[0]))
                            {
                                taskNumber.numtype = taskNumber.numtype.Substring(1, taskNumber.numtype.Length - 1);
                                dt_task_numberRepository.Update(taskNumber, true);
                            }
                            return;
                        }
                    }
                    // A duplicate found here ends the run through the catch, after the first
                    // lift's section has already done its work.
                    var agvbarcodetask = dt_AgvTaskRepository.FindFirst(f => f.agv_materbarcode.Contains(BarCodelist[0]));
                    if (agvbarcodetask != null)
                    {
                        throw new Exception(string.Format("提升机有下料请求，但当前条码已经存在任务{0}", BarCodelist[0]));
                    }
                    var stock = bill_stockRepository.FindFirst(v => v.BarCode == BarCodelist[0]);
                    if (stock == null)
                    {
                        DORDEBEX_Common.Tools.WriteLog.Info("Z_TSJ_DownTask").Write("提升机有下料请求，但请求条码未查询到库存信息，条码是" + BarCodelist[0] + DateTime.Now, "Z_TSJ_DownTask");
                        return;
                    }
                    // Same pairing and remainder rebuild as in the first section, using this
                    // lift's queue.
                    string materbarcode = BarCodelist[0] + ";" + BarCodelist[1];
                    DORDEBEX_Common.Tools.WriteLog.Info("负极提升机下料时的两个烘箱条码").Write(materbarcode + "\t" + DateTime.Now, "负极提升机下料时的两个烘箱条码");
                    for (int i = 2; i < BarCodelist.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(BarCodelist[i]))
                        {
                            barcode = barcode + BarCodelist[i] + ";";
                        }
                    }
                    // The remainder is saved before the task is added, as in the first section.
                    taskNumber.numtype = barcode;
                    dt_task_numberRepository.Update(taskNumber, true);
                    dt_agvtask dt_AgvTask = new dt_agvtask
                    {
                        agv_materbarcode = materbarcode,
                        agv_barcode = "",
                        agv_code = "负极2号AGV",
                        agv_createtime = DateTime.Now,
                        agv_fromaddress = fromAdd,
                        agv_grade = 1,
                        agv_materielid = stock.BarCode,
                        agv_qty = 1,
                        agv_tasknum = "KH-" + dt_Task_NumberServices.GetTaskNumber(dt_task_numberRepository, 1),
                        agv_taskstate = AgvTaskState.Create.ToString(),
                        agv_tasktype = TaskType.TaskType_Outbound.ToString(),
                        agv_toaddress = stock.Remark1,
                        agv_userid = "WCS",
                        agv_worktype = 1,
                    };
                    // The log line below also records the stock barcode, which is the first
                    // barcode of the pair.
                    dt_AgvTaskRepository.Add(dt_AgvTask, true);

                    DORDEBEX_Common.Tools.WriteLog.Info("Z_TSJ_DownTask").Write("Z_TSJ_DownTask" + dt_AgvTask.agv_tasknum + stock.BarCode + DateTime.Now, "Z_TSJ_DownTask");
                }


            }
            catch (Exception ex)
            {
                // Only the message is logged, with the current time appended, and the exception is
                // not rethrown, so the scheduler sees a normal return.
                DORDEBEX_Common.Tools.WriteLog.Info("Z_TSJ_DownTask").Write("Z_TSJ_DownTask" + ex.Message + DateTime.Now, "Z_TSJ_DownTask");
            }
            finally
            {
                // Runs on every exit from the try, including the early returns and the jump to the
                // label, so the next poll can enter.
                Interlocked.Exchange(ref _readZTSJSignalso, 0);
            }


        }

    }
}
