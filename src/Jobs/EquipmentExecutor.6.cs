/*
 * Polls equipment PLCs on scheduler runs and turns their material requests into AGV task rows.
 * Each method here is a static job guarded by its own Interlocked flag, so an overlapping call of
 * the same method skips instead of running twice. Each run builds a fresh VOLContext that its
 * repositories share. GMHKSB_UpTask creates Create-state tasks to a baking device when the
 * device's output code and the lift's signals allow it. JRSB_UpTask creates placeholder
 * WaitStockOut tasks for winding-machine ports after a successful MES stock request, and JROutBind
 * later fills those waiting tasks from JROutBind rows and moves them to Create.
 */
using Quartz;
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
        /// 格林晟烘烤机上料
        /// </summary>
        public static void GMHKSB_UpTask()
        {
            // Exchange returns the flag's previous value, so only the caller that finds 0 runs the
            // body; any call made meanwhile sees 1 and returns at once without doing anything.
            if (Interlocked.Exchange(ref _readGMHKUPSignalso, 1) == 0)
            {
                try
                {
                    // Every repository and the task-number service below are built on this one
                    // context, so they all read and save through it.
                    var context = new VOLContext();

                    WebResponseContent webResponse = new WebResponseContent();

                    Idt_task_numberRepository numberRepository = new dt_task_numberRepository(context);

                    dt_task_numberService taskNumberService = new dt_task_numberService(numberRepository);

                    base_ware_locationRepository base_Ware_LocationRepository = new base_ware_locationRepository(context);

                    Ibase_routing_tableRepository base_Routing_TableRepository = new base_routing_tableRepository(context);

                    bill_pda_groupdiskRepository bill_Pda_GroupdiskRepository = new bill_pda_groupdiskRepository(context);

                    Idt_agvtaskRepository dt_AgvTaskRepository = new dt_agvtaskRepository(context);

                    bill_group_stockRepository bill_Group_StockRepository = new bill_group_stockRepository(context);


                    // Devices are checked in this order. The break further down ends the run after
                    // the first device whose Out_MID reads 5, so the devices after it wait for a
                    // later run.
                    var hklist = new List<string> { "正极1号烘烤机", "正极2号烘烤机", "负极1号烘烤机", "负极2号烘烤机" };
                    foreach (var hksb in hklist)
                    {
                        // A device with no client of that name in WCSService.Clients is skipped.
                        var plc = WCSService.Clients.Find(v => v.PLCName == hksb);//加载设备信息
                        if (plc != null)
                        {
                            object IsRequest = plc.ReadValue(ConveyorLineInfoDBName.AGV_Trigger.ToString(), plc.PLCDescroption);
                            // Any value other than the exact string False counts as a request,
                            // including one that is neither true nor false.
                            if (IsRequest.ToString() != "False")  //判断PLC中是否有下料请求信号
                            {

                                List<dt_agvtask> dt_agvtasks = new List<dt_agvtask>();
                                // Devices whose description contains ZJSL are checked against
                                // tasks going to ZJSL-GMHX addresses, and all others against
                                // FJSL-GMHX. There is no state filter, so any existing task of
                                // that kind blocks new ones, whatever state it is in.
                                if (plc.PLCDescroption.Contains("ZJSL"))
                                {
                                    dt_agvtasks = dt_AgvTaskRepository.Find(v => v.agv_toaddress.Contains("ZJSL-GMHX")).ToList();
                                }
                                else
                                {
                                    dt_agvtasks = dt_AgvTaskRepository.Find(v => v.agv_toaddress.Contains("FJSL-GMHX")).ToList();
                                }
                                if (dt_agvtasks.Count < 1)
                                {
                                    // This code is read only once no task of that kind is
                                    // outstanding; it is passed on to GetEquipmentInfo below and
                                    // then tested for 5.
                                    object Out_MID = plc.ReadValue(ConveyorLineInfoDBName.Out_MID.ToString(), plc.PLCDescroption);//要求地址
                                    // The lift client is looked up by name on every pass. If it is
                                    // absent, ZJSL is null, the reads below throw, and the empty
                                    // catch ends the run without a log entry.
                                    var ZJSL = WCSService.Clients.Find(v => v.PLCName == "正极提升机");//加载设备信息

                                    object IsRequest_ZJSL_Z = ZJSL.ReadValue(ConveyorLineInfoDBName.Request_Out.ToString(), ZJSL.PLCDescroption);
                                    object IsRequest_ZJSL_F = ZJSL.ReadValue(ConveyorLineInfoDBName.Request_In.ToString(), ZJSL.PLCDescroption);
                                    object ZJSL_Out_Z = ZJSL.ReadValue(ConveyorLineInfoDBName.Out_Req.ToString(), ZJSL.PLCDescroption);
                                    object ZJSL_Out_F = ZJSL.ReadValue(ConveyorLineInfoDBName.In_Req.ToString(), ZJSL.PLCDescroption);
                                    // The device's code, the lift's two request flags and its two
                                    // states are passed to GetEquipmentInfo on every pass that
                                    // reaches here, whatever the code reads.
                                    SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDescroption, Out_MID.ToString(), "隔膜缓存线的下料请求：Z:" + IsRequest_ZJSL_Z + ",F:" + IsRequest_ZJSL_F, "隔膜缓存线的状态：Z:" + ZJSL_Out_Z + ",F:" + ZJSL_Out_F, "");
                                    // Only code 5 leads to task creation. Any other value leaves
                                    // this device and moves on to the next one.
                                    if (Out_MID.ToString() == "5")
                                    {
                                        // Each routing row that ends at this device is a candidate
                                        // source. One task is created per row whose lift check
                                        // passes, so two such rows can give two tasks in one pass.
                                        var base_routing_tables = base_Routing_TableRepository.Find(f => f.route_end == plc.PLCDescroption);
                                        foreach (var item in base_routing_tables)
                                        {
                                            // The Request_Out flag with Out_Req equal to 2 is
                                            // tried first, and the Request_In pair only when that
                                            // fails. Example: Request_Out True with Out_Req 1, and
                                            // Request_In True with In_Req 2, takes the second
                                            // branch. bool.Parse accepts only true or false in any
                                            // case, and int.Parse needs integer text; other
                                            // readings throw into the silent catch.
                                            if (bool.Parse(IsRequest_ZJSL_Z.ToString()) && int.Parse(ZJSL_Out_Z.ToString()) == 2)
                                            {
                                                // The material barcode is the current time in
                                                // yyyy-MM-dd-HH-mm-ss form written twice, prefixed A
                                                // and B and joined by a comma. The task starts in
                                                // Create state, with route_began as its source and
                                                // the device description as its destination.
                                                dt_agvtask task = new dt_agvtask()
                                                {
                                                    agv_materbarcode = "A" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ",B" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"),
                                                    agv_barcode = "",
                                                    agv_code = "负极2号AGV",
                                                    agv_createtime = System.DateTime.Now,
                                                    agv_realesstime = System.DateTime.Now,
                                                    agv_fromaddress = item.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = "隔膜物料",
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1),
                                                    agv_taskstate = TaskAGVStatusEnum.Create.ToString(),
                                                    agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString(),
                                                    agv_toaddress = plc.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                // Saved at once, so an exception later in the loop
                                                // does not undo tasks already added.
                                                dt_AgvTaskRepository.Add(task, isSaveChanges: true);
                                                WriteLog.Info("GMHKSB_UpTask").Write("GMHKSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "GMHKSB_UpTask");
                                            }
                                            else if (bool.Parse(IsRequest_ZJSL_F.ToString()) && int.Parse(ZJSL_Out_F.ToString()) == 2)
                                            {
                                                // Same task as the first branch, except that the two
                                                // barcode parts are joined by a semicolon instead of
                                                // a comma.
                                                dt_agvtask task = new dt_agvtask()
                                                {
                                                    agv_materbarcode = "A" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ";B" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"),
                                                    agv_barcode = "",
                                                    agv_code = "负极2号AGV",
                                                    agv_createtime = System.DateTime.Now,
                                                    agv_realesstime = System.DateTime.Now,
                                                    agv_fromaddress = item.route_began,
                                                    agv_grade = 1,
                                                    agv_materielid = "隔膜物料",
                                                    agv_qty = 1,
                                                    agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1),
                                                    agv_taskstate = TaskAGVStatusEnum.Create.ToString(),
                                                    agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString(),
                                                    agv_toaddress = plc.PLCDescroption,
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                dt_AgvTaskRepository.Add(task, isSaveChanges: true);
                                                WriteLog.Info("GMHKSB_UpTask").Write("GMHKSB_UpTask" + task.agv_tasknum + DateTime.Now.ToString(), "GMHKSB_UpTask");
                                            }
                                        }
                                        // Ends the device loop after the first device with code 5,
                                        // even when no routing row passed the lift check and
                                        // nothing was created.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleared in finally so the next run can start after an exception as well.
                    // Without it, every later call would see 1 and skip.
                    Interlocked.Exchange(ref _readGMHKUPSignalso, 0);
                }

            }
        }

        /// <summary>
        /// 收集备货-出库绑定到task
        /// </summary>
        public static void JROutBind()
        {
            // Uses its own flag, so it can overlap the other jobs here but not another run of
            // itself.
            if (Interlocked.Exchange(ref _readJROutBindSignalso, 1) == 0)
            {


                try
                {
                    var context = new VOLContext();
                    IJROutBindRepository jROutBindRepository = new JROutBindRepository(context);

                    Idt_agvtaskRepository dt_AgvTaskRepository = new dt_agvtaskRepository(context);

                    // The outer test compares the Find result with null rather than counting it.
                    // The per-row queries below repeat the JR and WaitStockOut filter and do the
                    // actual selection.
                    if (dt_AgvTaskRepository.Find(v => v.agv_toaddress.Contains("JR") && v.agv_taskstate == TaskAGVStatusEnum.WaitStockOut.ToString()) != null)
                    {
                        // Rows with a nonzero sum are pending bindings. A row that is bound is
                        // reset to sum 0, so it drops out of later runs until it is filled again.
                        List<JROutBind> jROutBinds = jROutBindRepository.Find(f => f.sum != 0);
                        if (jROutBinds != null)
                        {
                            // Rows are handled in list order. Each bound row saves before the next
                            // row is queried, so tasks already bound are in Create state and are
                            // not picked again by a later row.
                            for (int k = 0; k < jROutBinds.Count(); k++)
                            {
                                // The first two characters of the row's barcode must appear in the
                                // task's destination address. A barcode shorter than two
                                // characters throws, and the run ends in the catch, which logs it.
                                List<dt_agvtask> dt_agvtasks = dt_AgvTaskRepository.Find(v => v.agv_materielid == jROutBinds[k].materialtype && v.agv_toaddress.Contains(jROutBinds[k].barcode.Substring(0, 2)) && v.agv_toaddress.Contains("JR") && v.agv_taskstate == TaskAGVStatusEnum.WaitStockOut.ToString()).ToList();  //查询满足条件的任务
                                // A row with no matching waiting task is left untouched and is
                                // tried again on a later run.
                                if (dt_agvtasks.Count() > 0)
                                {
                                    // With enough tasks, exactly sum of them are bound. Example:
                                    // sum 3 with 5 tasks found binds tasks 0 to 2, and task 2 gets
                                    // remark true and qty 5, the number found rather than 3.
                                    if (dt_agvtasks.Count() >= jROutBinds[k].sum)
                                    {
                                        for (int i = 0; i < jROutBinds[k].sum; i++)
                                        {
                                            // The row's Devid becomes the source and Create marks
                                            // the task ready. These replace the placeholder source
                                            // and waiting state that JRSB_UpTask gave the task.
                                            dt_agvtasks[i].agv_fromaddress = jROutBinds[k].Devid;
                                            dt_agvtasks[i].agv_taskstate = TaskAGVStatusEnum.Create.ToString();
                                            // With an empty barcodes field, every task gets the
                                            // single barcode. Otherwise task i takes the i-th
                                            // comma-separated entry, so the list needs at least as
                                            // many entries as tasks being bound, or indexing
                                            // throws into the catch.
                                            if (string.IsNullOrEmpty(jROutBinds[k].barcodes))
                                            {
                                                dt_agvtasks[i].agv_materbarcode = jROutBinds[k].barcode;
                                            }
                                            else
                                            {
                                                dt_agvtasks[i].agv_materbarcode = jROutBinds[k].barcodes.Split(',')[i];
                                            }
                                            dt_agvtasks[i].agv_materielid = jROutBinds[k].materialtype;
                                            // Only the last bound task is marked, with remark true
                                            // and qty set to the number of tasks found.
                                            if (i == jROutBinds[k].sum - 1)
                                            {
                                                dt_agvtasks[i].agv_remark = "true";
                                                dt_agvtasks[i].agv_qty = dt_agvtasks.Count();
                                            }
                                            // The tasks are saved together with the cleared row
                                            // below, so an exception partway through binds none.
                                            dt_AgvTaskRepository.Update(dt_agvtasks[i], isSaveChanges: false);


                                        }
                                        // The row is cleared, sum included, and saved with true.
                                        // That save also writes the task updates held in the
                                        // shared context.
                                        jROutBinds[k].barcode = "";
                                        jROutBinds[k].materialtype = "";
                                        jROutBinds[k].sum = 0;
                                        jROutBinds[k].taskid = "";
                                        jROutBinds[k].barcodes = "";
                                        jROutBindRepository.Update(jROutBinds[k], true);
                                    }
                                    else
                                    {
                                        // With fewer tasks than sum, every found task is bound.
                                        // Example: sum 3 with 2 tasks found binds both, and task 1
                                        // gets remark true and qty 2.
                                        for (int i = 0; i < dt_agvtasks.Count(); i++)
                                        {
                                            dt_agvtasks[i].agv_fromaddress = jROutBinds[k].Devid;
                                            dt_agvtasks[i].agv_taskstate = TaskAGVStatusEnum.Create.ToString();
                                            if (string.IsNullOrEmpty(jROutBinds[k].barcodes))
                                            {
                                                dt_agvtasks[i].agv_materbarcode = jROutBinds[k].barcode;
                                            }
                                            else
                                            {
                                                // Same indexing rule as above: the barcodes list
                                                // needs an entry for every found task.
                                                dt_agvtasks[i].agv_materbarcode = jROutBinds[k].barcodes.Split(',')[i];
                                            }
                                            dt_agvtasks[i].agv_materielid = jROutBinds[k].materialtype;
                                            // In this branch the last task found is the one
                                            // marked.
                                            if (i == dt_agvtasks.Count() - 1)
                                            {
                                                dt_agvtasks[i].agv_remark = "true";
                                                dt_agvtasks[i].agv_qty = dt_agvtasks.Count();
                                            }
                                            dt_AgvTaskRepository.Update(dt_agvtasks[i], isSaveChanges: false);
                                        }
                                        // The row is reset exactly as in the full case, so sum
                                        // becomes 0 even though fewer than sum tasks were bound.
                                        // The rest of the demand is not kept on the row.
                                        jROutBinds[k].barcode = "";
                                        jROutBinds[k].materialtype = "";
                                        jROutBinds[k].sum = 0;
                                        jROutBinds[k].taskid = "";
                                        jROutBinds[k].barcodes = "";
                                        jROutBindRepository.Update(jROutBinds[k], true);
                                    }
                                }
                            }
                        }
                    }



                }
                catch (Exception ex)
                {
                    // Exceptions are logged with their message and not rethrown. Rows saved before
                    // the failure stay bound.
                    WriteLog.Info("JROutBind").Write("JROutBind" + ex.Message + DateTime.Now.ToString(), "JROutBind");
                }
                finally
                {
                    // Released in finally so that a failed run does not block later runs.
                    Interlocked.Exchange(ref _readJROutBindSignalso, 0);
                }
            }
        }

        /// <summary>
        /// 格林晟卷绕机上料
        /// </summary>
        public static void JRSB_UpTask()
        {
            // Guarded by its own flag, in the same way as the other two jobs.
            if (Interlocked.Exchange(ref _readJRSignalso, 1) == 0)
            {
                try
                {
                    var context = new VOLContext();

                    WebResponseContent webResponse = new WebResponseContent();

                    Idt_task_numberRepository numberRepository = new dt_task_numberRepository(context);

                    dt_task_numberService taskNumberService = new dt_task_numberService(numberRepository);

                    Idt_agvtaskRepository dt_AgvTaskRepository = new dt_agvtaskRepository(context);

                    IJROutBindRepository jROutBindRepository = new JROutBindRepository(context);

                    // Machines are checked in this order. The run ends after the first machine
                    // with any port requesting, so each run serves at most one machine.
                    var jrlist = new List<string> { "格林晟1号卷绕机",
                                                    "格林晟2号卷绕机",
                                                    "格林晟3号卷绕机",
                                                    "格林晟4号卷绕机",
                                                    "格林晟5号卷绕机", 
                                                    "格林晟6号卷绕机",
                                                    "格林晟7号卷绕机", 
                                                    "格林晟8号卷绕机",
                                                    "格林晟9号卷绕机",
                                                    "格林晟10号卷绕机"};
                    foreach (var JRSB in jrlist)
                    {
                        var plc = WCSService.Clients.Find(v => v.PLCName == JRSB);//加载设备信息
                        if (plc != null)
                        {
                            // These reads pass PLCName, where the baking job passes
                            // PLCDescroption. The four flags are the machine's four feed ports,
                            // and MID becomes the material id on each task it creates.
                            string Z_in = plc.ReadValue(ConveyorLineInfoDBName.Z_in.ToString(), plc.PLCName).ToString();
                            string F_in = plc.ReadValue(ConveyorLineInfoDBName.F_in.ToString(), plc.PLCName).ToString();
                            string Y_in = plc.ReadValue(ConveyorLineInfoDBName.Y_in.ToString(), plc.PLCName).ToString();
                            string H_in = plc.ReadValue(ConveyorLineInfoDBName.H_in.ToString(), plc.PLCName).ToString();
                            string mid = plc.ReadValue(ConveyorLineInfoDBName.MID.ToString(), plc.PLCName).ToString();
                            // A non-null MID string lets the machine's raw readings be logged
                            // before any flag is parsed.
                            if (mid != null)
                            {
                                WriteLog.Info("格林晟卷绕上料").Write(JRSB + "\t上料口1:" + Z_in + "\t上料口2:" + F_in + "\t上料口3:" + Y_in + "\t上料口4:" + H_in + "\t" + mid + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                dt_agvtask dt_Agvtask = new dt_agvtask();

                                // bool.Parse throws on any text other than true or false in any
                                // case. The catch logs and rethrows, ending the whole run.
                                if (bool.Parse(Z_in.ToString()) || bool.Parse(F_in.ToString()) || bool.Parse(Y_in.ToString()) || bool.Parse(H_in.ToString()))
                                {
                                    if (bool.Parse(Z_in.ToString()))
                                    {
                                        // Substring(3, 1) takes the single digit after the
                                        // three-character prefix. For the tenth machine that gives
                                        // 1, so the number is set to 10 explicitly.
                                        int dh = (Convert.ToInt32(JRSB.Substring(3, 1)));
                                        if (JRSB == "格林晟10号卷绕机")
                                        {
                                            dh = 10;
                                        }
                                        // Port numbers run four per machine: d = port + (machine -
                                        // 1) * 4. Example: machine 3, port 1 gives 1 + 8 = 9,
                                        // padded to 009.
                                        int d = 1 + (dh - 1) * 4;
                                        string dk = "";
                                        // Pads d to three digits. Here d is at most 40, so it
                                        // never needs more.
                                        if (d >= 10)
                                        {
                                            dk = "0" + d.ToString();
                                        }
                                        else
                                        {
                                            dk = "00" + d.ToString();
                                        }
                                        // Ports 1 and 2 use the FJSL prefix and ports 3 and 4 use
                                        // ZJSL. Every address contains JR, which JROutBind filters
                                        // on, and JROutBind also matches a row's two-character
                                        // barcode prefix against this address.
                                        dt_Agvtask.agv_toaddress = "FJSL-JRSB" + dk + "-B";
                                        dt_Agvtask.agv_barcode = "";
                                        dt_Agvtask.agv_code = "负极2号AGV";
                                        dt_Agvtask.agv_createtime = System.DateTime.Now;
                                        dt_Agvtask.agv_fromaddress = "nou";
                                        dt_Agvtask.agv_grade = 1;
                                        // Source nou, barcode daiding and state WaitStockOut are
                                        // placeholders. JROutBind later replaces them with the
                                        // bound source, barcode and Create state.
                                        dt_Agvtask.agv_materbarcode = "daiding";
                                        dt_Agvtask.agv_qty = 1;
                                        // A task number is requested before the duplicate check,
                                        // whether or not the task is added.
                                        dt_Agvtask.agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1);
                                        dt_Agvtask.agv_taskstate = TaskAGVStatusEnum.WaitStockOut.ToString();
                                        dt_Agvtask.agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString();
                                        dt_Agvtask.agv_userid = "WCS";
                                        dt_Agvtask.agv_worktype = 1;
                                        // JROutBind selects this task only for rows whose
                                        // materialtype equals this MID value.
                                        dt_Agvtask.agv_materielid = mid.ToString();
                                        // Any existing task with the same destination, in any
                                        // state, skips this port. This keeps at most one task per
                                        // port address.
                                        if (dt_AgvTaskRepository.FindFirst(f => f.agv_toaddress == dt_Agvtask.agv_toaddress) == null)
                                        {
                                            List<string> task_Devid = new List<string>() { "FJXL-FBT001", "FJXL-FBT002" };
                                            // Asks MES for stock for this task number, passing the
                                            // two listed devices, 4, the machine's MID and the
                                            // destination. The task is saved only if MES answers
                                            // with a code of 0 or less.
                                            MESback backmes = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, task_Devid, 4, mid, "", dt_Agvtask.agv_toaddress);
                                            // A null answer or a positive code logs the failure
                                            // and breaks out of the machine loop, ending the run.
                                            // This machine's remaining ports and all later
                                            // machines are not tried.
                                            if (backmes == null || backmes.Code > 0)
                                            {
                                                WriteLog.Info("格林晟卷绕上料").Write(JRSB + "要料失败" + backmes?.Message + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                                break;
                                            }
                                            // Each requested port adds its own dt_Agvtask instance;
                                            // the ports below start a new one.
                                            dt_AgvTaskRepository.Add(dt_Agvtask, isSaveChanges: true);
                                        }
                                    }
                                    if (bool.Parse(F_in.ToString()))
                                    {
                                        // A fresh instance keeps the port 1 task, which may
                                        // already have been added, from being changed.
                                        dt_Agvtask = new dt_agvtask();
                                        int dh = (Convert.ToInt32(JRSB.Substring(3, 1)));
                                        if (JRSB == "格林晟10号卷绕机")
                                        {
                                            dh = 10;
                                        }
                                        // Example: machine 3, port 2 gives 2 + 8 = 10, so the
                                        // address ends in JRSB010-B.
                                        int d = 2 + (dh - 1) * 4;
                                        string dk = "";
                                        if (d >= 10)
                                        {
                                            dk = "0" + d.ToString();
                                        }
                                        else
                                        {
                                            dk = "00" + d.ToString();
                                        }
                                        dt_Agvtask.agv_toaddress = "FJSL-JRSB" + dk + "-B";
                                        dt_Agvtask.agv_barcode = "";
                                        dt_Agvtask.agv_code = "负极2号AGV";
                                        dt_Agvtask.agv_createtime = System.DateTime.Now;
                                        dt_Agvtask.agv_fromaddress = "nou";
                                        dt_Agvtask.agv_grade = 1;
                                        dt_Agvtask.agv_materbarcode = "daiding";
                                        dt_Agvtask.agv_qty = 1;
                                        dt_Agvtask.agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1);
                                        dt_Agvtask.agv_taskstate = TaskAGVStatusEnum.WaitStockOut.ToString();
                                        dt_Agvtask.agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString();
                                        dt_Agvtask.agv_userid = "WCS";
                                        dt_Agvtask.agv_worktype = 1;
                                        dt_Agvtask.agv_materielid = mid.ToString();
                                        if (dt_AgvTaskRepository.FindFirst(f => f.agv_toaddress == dt_Agvtask.agv_toaddress) == null)
                                        {
                                            List<string> task_Devid = new List<string>() { "FJXL-FBT001", "FJXL-FBT002" };
                                            MESback backmes = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, task_Devid, 4, mid, "", dt_Agvtask.agv_toaddress);
                                            if (backmes == null || backmes.Code > 0)
                                            {
                                                WriteLog.Info("格林晟卷绕上料").Write(JRSB + "要料失败" + backmes?.Message + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                                break;
                                            }
                                            dt_AgvTaskRepository.Add(dt_Agvtask, isSaveChanges: true);
                                        }
                                    }
                                    if (bool.Parse(Y_in.ToString()))
                                    {
                                        dt_Agvtask = new dt_agvtask();
                                        int dh = (Convert.ToInt32(JRSB.Substring(3, 1)));
                                        if (JRSB == "格林晟10号卷绕机")
                                        {
                                            dh = 10;
                                        }
                                        // Example: machine 2, port 3 gives 3 + 4 = 7, giving
                                        // address ZJSL-JRSB007-B.
                                        int d = 3 + (dh - 1) * 4;
                                        string dk = "";
                                        if (d >= 10)
                                        {
                                            dk = "0" + d.ToString();
                                        }
                                        else
                                        {
                                            dk = "00" + d.ToString();
                                        }
                                        dt_Agvtask.agv_toaddress = "ZJSL-JRSB" + dk + "-B";
                                        dt_Agvtask.agv_barcode = "";
                                        dt_Agvtask.agv_code = "负极2号AGV";
                                        dt_Agvtask.agv_createtime = System.DateTime.Now;
                                        dt_Agvtask.agv_fromaddress = "nou";
                                        dt_Agvtask.agv_grade = 1;
                                        dt_Agvtask.agv_materbarcode = "daiding";
                                        dt_Agvtask.agv_qty = 1;
                                        dt_Agvtask.agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1);
                                        dt_Agvtask.agv_taskstate = TaskAGVStatusEnum.WaitStockOut.ToString();
                                        dt_Agvtask.agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString();
                                        dt_Agvtask.agv_userid = "WCS";
                                        dt_Agvtask.agv_worktype = 1;
                                        dt_Agvtask.agv_materielid = mid.ToString();
                                        if (dt_AgvTaskRepository.FindFirst(f => f.agv_toaddress == dt_Agvtask.agv_toaddress) == null)
                                        {
                                            List<string> task_Devid = new List<string>() { "FJXL-FBT001", "FJXL-FBT002" };
                                            MESback backmes = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, task_Devid, 4, mid, "", dt_Agvtask.agv_toaddress);
                                            if (backmes == null || backmes.Code > 0)
                                            {
                                                WriteLog.Info("格林晟卷绕上料").Write(JRSB + "要料失败" + backmes?.Message + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                                break;
                                            }
                                            dt_AgvTaskRepository.Add(dt_Agvtask, isSaveChanges: true);
                                        }
                                    }
                                    if (bool.Parse(H_in.ToString()))
                                    {
                                        dt_Agvtask = new dt_agvtask();
                                        int dh = (Convert.ToInt32(JRSB.Substring(3, 1)));
                                        if (JRSB == "格林晟10号卷绕机")
                                        {
                                            dh = 10;
                                        }
                                        // Example: machine 10, port 4 gives 4 + 36 = 40, the
                                        // highest number, giving address ZJSL-JRSB040-B.
                                        int d = 4 + (dh - 1) * 4;
                                        string dk = "";
                                        if (d >= 10)
                                        {
                                            dk = "0" + d.ToString();
                                        }
                                        else
                                        {
                                            dk = "00" + d.ToString();
                                        }
                                        dt_Agvtask.agv_toaddress = "ZJSL-JRSB" + dk + "-B";
                                        dt_Agvtask.agv_barcode = "";
                                        dt_Agvtask.agv_code = "负极2号AGV";
                                        dt_Agvtask.agv_createtime = System.DateTime.Now;
                                        dt_Agvtask.agv_fromaddress = "nou";
                                        dt_Agvtask.agv_grade = 1;
                                        dt_Agvtask.agv_materbarcode = "daiding";
                                        dt_Agvtask.agv_qty = 1;
                                        dt_Agvtask.agv_tasknum = "KH-" + taskNumberService.GetTaskNumber(numberRepository, 1);
                                        dt_Agvtask.agv_taskstate = TaskAGVStatusEnum.WaitStockOut.ToString();
                                        dt_Agvtask.agv_tasktype = TaskAGVTypeEnum.TaskType_Outbound.ToString();
                                        dt_Agvtask.agv_userid = "WCS";
                                        dt_Agvtask.agv_worktype = 1;
                                        dt_Agvtask.agv_materielid = mid.ToString();
                                        if (dt_AgvTaskRepository.FindFirst(f => f.agv_toaddress == dt_Agvtask.agv_toaddress) == null)
                                        {
                                            List<string> task_Devid = new List<string>() { "FJXL-FBT001", "FJXL-FBT002" };
                                            MESback backmes = MESAPIInvoke.OutNeedStosk(dt_Agvtask.agv_tasknum, task_Devid, 4, mid, "", dt_Agvtask.agv_toaddress);
                                            if (backmes == null || backmes.Code > 0)
                                            {
                                                WriteLog.Info("格林晟卷绕上料").Write(JRSB + "要料失败" + backmes?.Message + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                                break;
                                            }
                                            dt_AgvTaskRepository.Add(dt_Agvtask, isSaveChanges: true);
                                        }
                                    }
                                    // This log shows the task number held by dt_Agvtask,
                                    // which is the number drawn for the last port that requested
                                    // material.
                                    WriteLog.Info("格林晟卷绕上料").Write(JRSB + "\t" + dt_Agvtask.agv_tasknum + "\t上料口1:" + Z_in + "\t上料口2:" + F_in + "\t上料口3:" + Y_in + "\t上料口4:" + H_in + "\t" + mid + "\t" + DateTime.Now.ToString(), "格林晟卷绕上料");
                                    // Ends the run after the first machine with a requesting port,
                                    // even if every port was skipped as a duplicate.
                                    break;
                                }
                                else
                                {
                                    // No port is requesting, so the loop moves on to the next
                                    // machine.
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }



                }
                catch (Exception ex)
                {
                    // Unlike the other two jobs, this one logs the exception and rethrows it to
                    // the caller. The finally block still clears the flag as the exception leaves
                    // the method.
                    WriteLog.Info("JRSB_UpTask").Write("JRSB_UpTask" + ex.Message, "JRSB_UpTask");
                    throw;
                }
                finally
                {
                    // Released here so that a rethrown exception does not leave the job blocked
                    // for later runs.
                    Interlocked.Exchange(ref _readJRSignalso, 0);
                }
            }
        }
    }
}
