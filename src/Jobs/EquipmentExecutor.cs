/*
 * Two polling jobs turn PLC signals and database state into AGV transport tasks. CBJtask takes the
 * first pending PDA group-disk record and walks the routes that leave its device. On the first
 * route whose lift-side request reads "1" and whose location holds goods, it writes one outbound
 * AGV task, marks the location 出货 and adds a group-stock row. F_FQSB_DownTask polls a slitter's
 * PLC and asks MES to confirm unloading, then builds two or three linked AGV tasks on the first
 * eligible 入货 location, sized by the reel totals on axes A and B. Each method is guarded by its
 * own static flag so overlapping calls skip, and each builds a fresh VOLContext that all its
 * repositories share.
 */
using HslCommunication.LogNet;
using Newtonsoft.Json;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.WCSClient;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using DORDEBEX_Core.Utilities;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {

        /// <summary>
        /// Runs one pass and returns at once when another pass is still running. At most one route
        /// is handled per pass, because the loop breaks after the first task it creates.
        /// </summary>
        public static void CBJtask()
        {
            // Interlocked.Exchange stores 1 and returns the old value, so only the caller that
            // found 0 enters and a concurrent caller sees 1 and does nothing. The finally block
            // puts 0 back, so a pass that throws does not leave the flag stuck.
            if (Interlocked.Exchange(ref _readFJCBJSignalso, 1) == 0)
            {
                try
                {
                    // 数据库连接
                    VOLContext currentDbContext = new VOLContext();
                    WebResponseContent content = new WebResponseContent();
                    // The task-number repository goes to the service and is passed again to
                    // GetTaskNumber below; both wrap the same context as the other repositories.
                    Idt_task_numberRepository? _dt_task_numberRepository = new dt_task_numberRepository(currentDbContext);
                    dt_task_numberService? _dt_task_numberService = new dt_task_numberService(_dt_task_numberRepository);
                    Ibase_ware_locationRepository base_ware_locationRepository = new base_ware_locationRepository(currentDbContext);
                    var _routing_TableRepository = new base_routing_tableRepository(currentDbContext);
                    var bill_pda_groupdiskRepository = new bill_pda_groupdiskRepository(currentDbContext);
                    var _AGVtaskRepository = new dt_agvtaskRepository(currentDbContext);
                    var _bill_group_stockRepository = new bill_group_stockRepository(currentDbContext);
                    // Only the first record flagged ishandle == 1 is handled per pass; any other
                    // pending records wait for later passes.
                    var PDAtask = bill_pda_groupdiskRepository.FindFirst(v => v.ishandle == 1);
                    if (PDAtask!=null)
                    {
                        // Routes are matched on route_began equal to the record's Devid; ToList
                        // loads them first so the loop body can run its own queries on the same
                        // context while iterating.
                        foreach (var route in _routing_TableRepository.Find(v => v.route_began == PDAtask.Devid).ToList())
                        {
                            // The AGV PLC is looked up by name on every route, and the lift-side
                            // request for the route's end point is read and turned into a string
                            // for the comparison below; List.Find returns null when no client has
                            // that name.
                            var d = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV").ReadValue(ConveyorLineInfoDBName.提升机处请求.ToString(), route.route_end).ToString();
                            // The storage location is matched on upper_code equal to the route
                            // end.
                            var model = base_ware_locationRepository.FindFirst(v => v.upper_code == route.route_end);
                            // Only a request value of exactly "1" leads further; any other value
                            // moves on to the next route.
                            if (d == "1")
                            {
                                // A location in state 有货 gets a task and any other state continues
                                // with the next route, so the first route that is both requested
                                // and stocked wins.
                                if (model.location_state == LocationStateEnum.有货.ToString())
                                {
                                    // The task runs from the route start to the route end and
                                    // carries the PDA record's barcode and material type; its
                                    // number is "KH-" followed by the next number from the
                                    // service.
                                    dt_agvtask dt_Agvtask = new dt_agvtask
                                    {
                                        agv_materbarcode = PDAtask.BarCode,
                                        agv_barcode = "",
                                        agv_code = "负极1号AGV",
                                        agv_createtime = DateTime.Now,
                                        agv_fromaddress = route.route_began,
                                        agv_grade = 1,
                                        agv_materielid = PDAtask.MaterialType,
                                        agv_qty = 1,
                                        agv_tasknum = "KH-" + _dt_task_numberService.GetTaskNumber(_dt_task_numberRepository, 1),
                                        agv_taskstate = "Create",
                                        agv_tasktype = "TaskType_Outbound",
                                        agv_toaddress = route.route_end,
                                        agv_userid = "WCS",
                                        agv_worktype = 1,
                                    };
                                    _AGVtaskRepository.Add(dt_Agvtask, true);
                                    WriteLog.Info("CBJtask").Write("CBJtask接口" + dt_Agvtask.agv_tasknum + System.DateTime.Now.ToString(), "CBJtask");
                                    // Clearing ishandle on the loaded record is what keeps it out
                                    // of the ishandle == 1 query on later passes.
                                    PDAtask.ishandle = 0;
                                    // Switching the location to 出货 stops the 有货 check from
                                    // matching it again on the next pass.
                                    model.location_state = LocationStateEnum.出货.ToString();
                                    base_ware_locationRepository.Update(model, true);
                                    // The new group-stock row copies barcode, material type and
                                    // status from the PDA record, with a fresh Guid, first_tb 0
                                    // and empty process status strings.
                                    bill_group_stock bill_Group_Stock = new bill_group_stock();
                                    bill_Group_Stock.stock_id = Guid.NewGuid();
                                    bill_Group_Stock.MaterialType = PDAtask.MaterialType;
                                    bill_Group_Stock.BarCode = PDAtask.BarCode;
                                    bill_Group_Stock.MaterialStatus = PDAtask.MaterialStatus;
                                    bill_Group_Stock.first_tb = 0;
                                    bill_Group_Stock.TB_Status = "";
                                    bill_Group_Stock.FQ_Status = "";
                                    bill_Group_Stock.GY_Status = "";
                                    bill_Group_Stock.QX_Status = "";
                                    bill_Group_Stock.created_user = "WCS";
                                    bill_Group_Stock.created_time = DateTime.Now;
                                    bill_Group_Stock.updated_user = "WCS";
                                    bill_Group_Stock.updated_time = DateTime.Now;
                                    _bill_group_stockRepository.Add(bill_Group_Stock, true);
                                    // Leaving the route loop here limits each pass to a single
                                    // task.
                                    break;
                                }
                                else
                                    continue;
                            }
                        }
                    }
                   
                     
                }
                catch (Exception sss)
                {

                }
                                                        finally
                {
                    // Runs on every exit path, including exceptions, which the empty catch above
                    // discards without logging.
                    Interlocked.Exchange(ref _readFJCBJSignalso, 0);

                }
            }
        }

        /// <summary>
        /// Polls each listed slitter once per pass and may create one set of AGV tasks for the
        /// first usable route; returns at once if a previous pass still holds the flag.
        /// </summary>
        public static void F_FQSB_DownTask()
        {
            // Same single-entry guard as CBJtask but on a separate flag, so the two jobs can run
            // side by side while neither overlaps itself.
            if (Interlocked.Exchange(ref _readFFQDOWNSignalso, 1) == 0)
            {
                try
                {
                    VOLContext currentDbContext = new VOLContext();
                    Idt_task_numberRepository? _dt_task_numberRepository = new dt_task_numberRepository(currentDbContext);
                    dt_task_numberService? _dt_task_numberService = new dt_task_numberService(_dt_task_numberRepository);
                    var base_ware_locationRepository = new base_ware_locationRepository(currentDbContext);
                    var _routing_TableRepository = new base_routing_tableRepository(currentDbContext);
                    var bill_pda_groupdiskRepository = new bill_pda_groupdiskRepository(currentDbContext);
                    var _AGVtaskRepository = new dt_agvtaskRepository(currentDbContext);
                    var _bill_group_stockRepository = new bill_group_stockRepository(currentDbContext); 
                    var equipmentRepository = new equipmentRepository(currentDbContext);
                    // The list holds one machine name; adding names makes the loop below poll each
                    // one in turn within the same pass.
                    List<string> PLCNamelist = new List<string>
                    {
                        "负机2号分切机"
                    };
                    // The AGV PLC client is looked up once and reused for every route reading
                    // below.
                    PLCClient plcAGV = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                    foreach (var FQSB in PLCNamelist)
                    {
                        // Find returns the first client whose PLCName matches, or null.
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == FQSB);
                        // Any AGV task with an empty to-address whose from-address starts with FJ
                        // makes this machine wait; the tasks built below all leave agv_toaddress
                        // empty, so while they remain they hold back new ones whenever their
                        // from-address starts with FJ.
                        if (_AGVtaskRepository.FindFirst(f => f.agv_toaddress == "" && f.agv_fromaddress.Substring(0, 2) == "FJ") != null)
                            continue;
                        // Both readings come from the machine's own PLC at its PLCDescroption
                        // address and are kept as strings.
                        var GroupNo = plc.ReadValue(ConveyorLineInfoDBName.极卷组号.ToString(), plc.PLCDescroption).ToString();
                        var Whetherthereisareel = plc.ReadValue(ConveyorLineInfoDBName.极卷组放卷呼叫.ToString(), plc.PLCDescroption).ToString();
                        // The raw readings are passed to GetEquipmentInfo together with the unload
                        // location before any decision is taken.
                        SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDownLoc, GroupNo, Whetherthereisareel, "", "");
                        // The group-number reading must be text that bool.Parse accepts, such as
                        // "True" or "False"; anything else throws and ends the pass in the catch.
                        // Only a true value goes on to MES.
                        if (bool.Parse(GroupNo))
                        {
                            // MES is asked about unloading at this machine's unload location with
                            // the call reading; Code 0 lets the pass go on, and any other code is
                            // logged with its message.
                            var material = MESAPIInvoke.EquipUnloading(plc.PLCDownLoc, Whetherthereisareel);
                            if (material.Code == 0)
                            {
                                // Routes start at the machine's unload location and are loaded
                                // into a list before the loop queries the context again.
                                foreach (var route in _routing_TableRepository.Find(v => v.route_began == plc.PLCDownLoc).ToList())
                                {
                                    // The request signal at the route end is read from the AGV
                                    // PLC, and each reading is recorded with a message naming the
                                    // location and its value.
                                    var d = plcAGV.ReadValue(ConveyorLineInfoDBName.提升机处请求.ToString(), route.route_end).ToString();
                                    SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDownLoc, GroupNo, Whetherthereisareel, "", route.route_end + "的货位状态是" + d);
                                    // The test is the opposite of CBJtask: only a value other than
                                    // "1" is handled, while a "1" simply moves on to the next
                                    // route.
                                    if (d != "1")
                                    {
                                        var model = base_ware_locationRepository.FindFirst(v => v.upper_code == route.route_end);
                                        // Only a location in state 入货 is used; any other state
                                        // reaches the continue below and the next route is tried.
                                        if (model.location_state == LocationStateEnum.入货.ToString())
                                        {

                                            // The 目前最大库存宽度 reading is held in a variable named
                                            // weight and used as a per-reel amount, and the two
                                            // counts are the reels waiting on axes A and B. A
                                            // reading that does not parse throws and ends the
                                            // pass.
                                            var weight = float.Parse(plc.ReadValue(ConveyorLineInfoDBName.目前最大库存宽度.ToString(), plc.PLCDescroption).ToString());
                                            var qty_A = int.Parse(plc.ReadValue(ConveyorLineInfoDBName.A轴待切入数量.ToString(), plc.PLCDescroption).ToString());
                                            var qty_B = int.Parse(plc.ReadValue(ConveyorLineInfoDBName.B轴待切入数量.ToString(), plc.PLCDescroption).ToString());
                                            SchedulerExecuteBase.GetEquipmentInfo(plc.PLCDownLoc, GroupNo, Whetherthereisareel,
                                                    "宽度：" + weight.ToString() + ",A轴卷数：" + qty_A.ToString() + ",B轴卷数：" + qty_B.ToString(),
                                                    route.route_end + "的货位状态是" + d);
                                            // Convert.ToInt32 on a float rounds to the nearest
                                            // integer with ties to even, so 150.5 becomes 150 and
                                            // 151.5 becomes 152. With width 150, 3 reels on A and
                                            // 3 on B, the totals are 450 and 450.
                                            int Weight_A = Convert.ToInt32(weight) * qty_A;
                                            int Weight_B = Convert.ToInt32(weight) * qty_B;
                                            // One number is drawn per pass and shared by every
                                            // task of the set, which are told apart by the
                                            // suffixes :1, :2 and a final one ending in ,END.
                                            string tasknum = "KH-" + _dt_task_numberService.GetTaskNumber(_dt_task_numberRepository, 1);
                                            // Over 750 with axis B loaded, only B is fetched: with
                                            // 450 + 450 = 900 this branch creates a B pickup and a
                                            // closing task.
                                            if (Weight_A + Weight_B > 750 && Weight_B != 0)
                                            {
                                                // The pickup starts from the route start, is tagged
                                                // B in agv_barcode, uses the material type returned
                                                // by MES and has worktype 1.
                                                dt_agvtask dt_Agvtask = new dt_agvtask
                                                {
                                                    agv_materbarcode = "daiding",
                                                    agv_barcode = "B",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    //获取物料码
                                                    agv_materielid = material.MaterialType,
                                                    agv_qty = 1,
                                                    agv_tasknum = tasknum + ":1",
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = "",
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                _AGVtaskRepository.Add(dt_Agvtask, true);
                                                // The closing task starts from the route end, has
                                                // worktype 3 and carries the END suffix that marks
                                                // the last task of the set.
                                                dt_agvtask dt_Agvtask_1 = new dt_agvtask
                                                {
                                                    agv_materbarcode = "daiding",
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_end,
                                                    agv_grade = 1,
                                                    //获取物料码
                                                    agv_materielid = material.MaterialType,
                                                    agv_qty = 1,
                                                    agv_tasknum = tasknum + ":2,END",
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = "",
                                                    agv_userid = "WCS",
                                                    agv_worktype = 3
                                                };
                                                _AGVtaskRepository.Add(dt_Agvtask_1, true);
                                                // The location moves from 入货 to 出货, so later passes
                                                // no longer pick it.
                                                model.location_state = LocationStateEnum.出货.ToString();
                                                base_ware_locationRepository.Update(model, true);
                                                // Leaving the route loop limits each pass to one
                                                // task set.
                                                break;
                                            }
                                            // Only axis A holds reels, within one vehicle's
                                            // 750, so a single A pickup plus the return task is enough.
                                            if (Weight_B == 0 && Weight_A != 0 && Weight_A <= 750)
                                            {
                                                // Same pair as the branch above, but the pickup is
                                                // tagged A in agv_barcode.
                                                dt_agvtask dt_Agvtask = new dt_agvtask
                                                {
                                                    agv_materbarcode = "daiding",
                                                    agv_barcode = "A",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_began,
                                                    agv_grade = 1,
                                                    //获取物料码
                                                    agv_materielid = material.MaterialType,
                                                    agv_qty = 1,
                                                    agv_tasknum = tasknum + ":1",
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = "",
                                                    agv_userid = "WCS",
                                                    agv_worktype = 1
                                                };
                                                _AGVtaskRepository.Add(dt_Agvtask, true);
                                                dt_agvtask dt_Agvtask_1 = new dt_agvtask
                                                {
                                                    agv_materbarcode = "daiding",
                                                    agv_barcode = "",
                                                    agv_code = "负极1号AGV",
                                                    agv_createtime = DateTime.Now,
                                                    agv_fromaddress = route.route_end,
                                                    agv_grade = 1,
                                                    //获取物料码
                                                    agv_materielid = material.MaterialType,
                                                    agv_qty = 1,
                                                    agv_tasknum = tasknum + ":2,END",
                                                    agv_taskstate = "Create",
                                                    agv_tasktype = "TaskType_Outbound",
                                                    agv_toaddress = "",
                                                    agv_userid = "WCS",
                                                    agv_worktype = 3
                                                };
                                                _AGVtaskRepository.Add(dt_Agvtask_1, true);
                                                model.location_state = LocationStateEnum.出货.ToString();
                                                base_ware_locationRepository.Update(model, true);
                                                break;
                                            }
                                            // An axis-A-only total over 750 fits neither branch
                                            // above and leaves here with no task. Past this point
                                            // the total is at most 750. That includes both counts
                                            // being zero, which still creates the three tasks
                                            // below.
                                            if (Weight_A + Weight_B > 750)
                                                break;
                                            // Reached with a total of at most 750. For example,
                                            // width 150 with 3 reels on A and 2 on B gives 450 +
                                            // 300 = 750, which is not over 750, so A pickup :1, B
                                            // pickup :2 and closing task :3,END are created. A
                                            // B-only load within 750 also lands here and still
                                            // gets the A pickup.
                                            dt_agvtask dt_Agvtask_2 = new dt_agvtask
                                            {
                                                agv_materbarcode = "daiding",
                                                agv_barcode = "A",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = route.route_began,
                                                agv_grade = 1,
                                                //获取物料码
                                                agv_materielid = material.MaterialType,
                                                agv_qty = 1,
                                                agv_tasknum = tasknum + ":1",
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = "",
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };
                                            _AGVtaskRepository.Add(dt_Agvtask_2, true);
                                            // The B pickup also starts from the route start, as
                                            // the second step of the set.
                                            dt_agvtask dt_Agvtask_3 = new dt_agvtask
                                            {
                                                agv_materbarcode = "daiding",
                                                agv_barcode = "B",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = route.route_began,
                                                agv_grade = 1,
                                                //获取物料码
                                                agv_materielid = material.MaterialType,
                                                agv_qty = 1,
                                                agv_tasknum = tasknum + ":2",
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = "",
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };
                                            _AGVtaskRepository.Add(dt_Agvtask_3, true);
                                            // The closing task from the route end finishes the set
                                            // of three.
                                            dt_agvtask dt_Agvtask_4 = new dt_agvtask
                                            {
                                                agv_materbarcode = "daiding",
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = route.route_end,
                                                agv_grade = 1,
                                                //获取物料码
                                                agv_materielid = material.MaterialType,
                                                agv_qty = 1,
                                                agv_tasknum = tasknum + ":3,END",
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = "",
                                                agv_userid = "WCS",
                                                agv_worktype = 3
                                            };
                                            _AGVtaskRepository.Add(dt_Agvtask_4, true);
                                            // As in the other branches, the location is marked 出货
                                            // before leaving the route loop.
                                            model.location_state = LocationStateEnum.出货.ToString();
                                            base_ware_locationRepository.Update(model, true);
                                            break;
                                        }
                                        // Reached only when the location is not 入货; it moves on to
                                        // the next route.
                                        continue;
                                    }
                                }
                            }
                            else
                                WriteLog.Info("F_FQSB_DownTask").Write("调用MES接口EquipUnloading失败" + material.Message, "F_FQSB_DownTask");
                        }
                    }
                }
                catch (Exception ee)
                {
                    // Errors from any step, including PLC readings that fail to parse, are logged
                    // with their message.
                    WriteLog.Info("F_FQSB_DownTask").Write("F_FQSB_DownTask" + ee.Message, "F_FQSB_DownTask");
                }
                                                        finally
                {
                    // Clears the flag on every exit so the next scheduled pass can run.
                    Interlocked.Exchange(ref _readFFQDOWNSignalso, 0);
                }
            }
        }

    }
}
