/*
 * Two polling jobs create AGV transport tasks by reading PLC signals and checking location and
 * stock records. F_GYSB_UpTask walks three listed machine PLCs. For a machine that requests
 * material and has no open AGV task, it does one of two things: it asks MES for material from the
 * JJK store and sends it to the machine or to its buffer position, or it moves matching stock
 * already waiting in the buffer to the machine. F_InOut_Djjk walks a fixed list of buffer
 * positions and sends stock that passed the stage check for its buffer type to the JJK location
 * FJXL-JJK001. Each method guards itself with its own Interlocked flag and builds a fresh
 * VOLContext per pass. Both hold the requestFJJK lock while checking and claiming the JJK
 * location.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using Quartz;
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
using TORVOBEX;
using TORVOBEX.WCSClient;
using System.Linq;
using System.Linq.Expressions;
using DORDEBEX_Entity;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase
    {

        /// <summary>
        /// Runs one polling pass over the machine PLCs and creates at most one AGV task per
        /// machine. Creating a JJK request ends the whole pass. Any exception, such as a failed PLC
        /// read or a missing route or location record, is caught at the end, logged by message
        /// only, and ends the pass.
        /// </summary>
        public static void F_GYSB_UpTask()
        {
            // Interlocked.Exchange sets the flag to 1 and returns its old value, so only a call
            // that finds 0 runs. An overlapping call returns at once without waiting, and the
            // finally block puts 0 back.
            if (Interlocked.Exchange(ref _readFGYUPSignalso, 1) == 0)
            {
                try
                {
                    // One context backs every repository built here, so the location updates and
                    // task inserts below all go through it.
                    VOLContext dBContext = new VOLContext();
                    WebResponseContent content = new WebResponseContent();
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dBContext);
                    Ibase_routing_tableRepository beltRepository = new base_routing_tableRepository(dBContext);

                    Ibill_pda_groupdiskRepository bill_pda_groupdiskRepository_ = new bill_pda_groupdiskRepository(dBContext);

                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dBContext);
                    // tasknumber draws each new task number from tasknumberRep, and the result is
                    // prefixed with "KH-".
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);

                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dBContext);
                    Ibill_group_stockRepository panRepository = new bill_group_stockRepository(dBContext);

                    Idt_agvtask_htyRepository agvtaskRepository = new dt_agvtask_htyRepository(dBContext);

                    // Only these three PLC names are polled, in this order; a name with no
                    // connected client is skipped.
                    List<string> GYSBList = new List<string>();
                    GYSBList.Add("负极1号辊压机");
                    GYSBList.Add("负极2号辊压机");
                    GYSBList.Add("负极3号辊压机");

                    // The AGV PLC answers the Is_Idle reads for the route start and the JJK
                    // pick-up point. It is looked up once per pass, and if it is absent the first
                    // read on it throws and the catch ends the pass.
                    PLCClient MLCAGV = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");

                    foreach (var GYSB in GYSBList)
                    {
                        PLCClient plc = WCSService.Clients.Find(v => v.PLCName == GYSB);
                        if (plc != null)
                        {
                            // A machine that is already the target of any open AGV task gets
                            // nothing new this pass, which keeps one open delivery per machine.
                            dt_agvtask DTAgv = agvRepository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption);
                            if (DTAgv == null)
                            {
                                // The request signal is compared as text. "False" means only the
                                // reading is reported; any other text goes on to the task checks.
                                var SFQY = plc.ReadValue(ConveyorLineInfoDBName.PalletReq_PLC.ToString(), plc.PLCDescroption).ToString();//工装表示请求1，为0时清除请求，需加判断
                                if (SFQY == "False")
                                {
                                    var sfqy = "启用工单为：" + SFQY;
                                    GetEquipmentInfo(plc.PLCDescroption, "", sfqy, "", "");
                                }
                                else
                                {
                                    // lastagvtask is null when this machine has no finished task
                                    // history yet.
                                    var lastagvtask = agvtaskRepository.Find(f => f.agv_toaddress == plc.PLCDescroption && f.agv_operatetype != "ManualDeletion").OrderByDescending(o => o.agv_finishedtime).FirstOrDefault();
                                    var Cgks = "False";
                                    // Only after more than 5 minutes since the last
                                    // non-manually-deleted task to this machine finished, or with
                                    // no such task, is the start signal read; before that Cgks
                                    // stays "False", so the task goes to the buffer rack rather
                                    // than straight to the machine.
                                    if (lastagvtask == null || (DateTime.Now - Convert.ToDateTime(lastagvtask.agv_finishedtime)).TotalMinutes > 5)
                                    {
                                        //生产开始工单
                                        Cgks = plc.ReadValue(ConveyorLineInfoDBName.BeginInfor.ToString(), plc.PLCDescroption).ToString();
                                    }
                                    //物料编码
                                    var CpCode = plc.ReadValue(ConveyorLineInfoDBName.MaterialCode_PLC.ToString(), plc.PLCDescroption).ToString();
                                    // When the material-code text is null, the machine is reported
                                    // with it and skipped for this pass.
                                    if (CpCode == null)
                                    {
                                        GetEquipmentInfo(plc.PLCDescroption, "", CpCode, "", "");
                                        continue;
                                    }
                                    // Pcm is the QR code read from the machine; it is passed to
                                    // MES together with the material code.
                                    var Pcm = plc.ReadValue(ConveyorLineInfoDBName.QRCode_PLC.ToString(), plc.PLCDescroption).ToString();

                                    // The route whose end is this machine gives route_began, the
                                    // buffer position in front of it. wlrFrom is the location
                                    // record whose upper or lower code matches that position.
                                    base_routing_table routes = beltRepository.FindFirst(f => f.route_end == plc.PLCDescroption);
                                    base_ware_location wlrFrom = locRepository.FindFirst(f => f.upper_code == routes.route_began || f.down_code == routes.route_began);
                                    // state is the AGV PLC's idle signal for that buffer position;
                                    // only "1" allows a JJK request below.
                                    string state = MLCAGV.ReadValue(ConveyorLineInfoDBName.Is_Idle.ToString(), routes.route_began).ToString();
                                    //获得配置表对应机台的PLC描述记录机台上报信息信息

                                    GetEquipmentInfo(plc.PLCDescroption, Cgks, CpCode, Pcm, state);
                                    // F_InOut_Djjk holds requestFJJK too while it checks and
                                    // claims the JJK location, so the JJK checks and claims of the
                                    // two methods do not interleave.
                                    lock (requestFJJK)
                                    {
                                        //当原材料位存在信号，出口缓存区已经搬空，原材料位任务没有取货，创建任务
                                        if (state == "1")
                                        {
                                            if (wlrFrom.location_state == DORDEBEX_Common.LocationStateEnum.Free.ToString())
                                            {
                                                // The filter matches open tasks into a JJK position
                                                // from an FJ position, and open requests from "nou"
                                                // to an FJ buffer. While any such task exists, this
                                                // method makes no new request.
                                                if (agvRepository.FindFirst(f => f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("FJ") || (f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("FJ"))) == null)
                                                {
                                                    // The request goes ahead only when the JJK location
                                                    // record is Free and the AGV PLC reports its lower
                                                    // code FJXL-JJK001 idle ("1").
                                                    var jjkloca = locRepository.FindFirst(f => f.down_code == "FJXL-JJK001" || f.upper_code == "FJSL-JJK001");
                                                    var jjkToAddress = MLCAGV.ReadValue(ConveyorLineInfoDBName.Is_Idle.ToString(), "FJXL-JJK001").ToString();
                                                    if (jjkloca.location_state == LocationStateEnum.Free.ToString() && jjkToAddress == "1")
                                                    {
                                                        //生成报工申请
                                                        dt_agvtask agvtask = new dt_agvtask
                                                        {
                                                            agv_materbarcode = "daiding",
                                                            agv_barcode = "",
                                                            agv_code = "负极1号AGV",
                                                            agv_createtime = DateTime.Now,
                                                            agv_fromaddress = $"nou",
                                                            agv_grade = 1,
                                                            agv_materielid = CpCode,
                                                            agv_qty = 1,
                                                            agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                            agv_taskstate = "WaitStockOut",
                                                            agv_tasktype = "TaskType_Outbound",
                                                            agv_userid = "WCS",
                                                            agv_worktype = 1
                                                        };
                                                        // DTAgv is always null here because of the check
                                                        // above, so the target depends only on Cgks: "True"
                                                        // sends material straight to the machine, and
                                                        // "False" sends it to route_began. For example, if
                                                        // the last task finished 3 minutes ago, Cgks stays
                                                        // "False" and the task targets the buffer.
                                                        // bool.Parse throws on any other text, and the catch
                                                        // then ends the pass.
                                                        if (bool.Parse(Cgks) && DTAgv == null)
                                                        {
                                                            agvtask.agv_toaddress = plc.PLCDescroption;
                                                        }
                                                        else
                                                        {
                                                            agvtask.agv_toaddress = routes.route_began;
                                                        }
                                                        // MES is asked to release material for this task
                                                        // number, material code and QR code. A null reply
                                                        // skips this machine without writing anything, and
                                                        // the pass moves on.
                                                        var check = MESAPIInvoke.OutNeedStosk(agvtask.agv_tasknum, null, 2, CpCode, Pcm, plc.PLCDescroption);
                                                        if (check == null)
                                                        {
                                                            continue;
                                                        }
                                                        // The JJK claim, the optional buffer claim and the
                                                        // task insert run together inside
                                                        // DbContextBeginTransaction, with the JJK location
                                                        // set to InTask first.
                                                        locRepository.DbContextBeginTransaction(() =>
                                                        {
                                                            jjkloca.location_state = LocationStateEnum.InTask.ToString(); //添加状态
                                                            locRepository.Update(jjkloca, true);
                                                            // The buffer is marked InTask only when the request
                                                            // targets an HCJ position; a task straight to the
                                                            // machine leaves the buffer state unchanged.
                                                            if (agvtask.agv_toaddress.Contains("HCJ"))
                                                            {
                                                                wlrFrom.location_state = LocationStateEnum.InTask.ToString();
                                                                locRepository.Update(wlrFrom, true);
                                                            }
                                                            agvRepository.Add(agvtask, true);
                                                            WriteLog.Info("F_GYSB_UpTask").Write("F_GYSB_UpTask" + agvtask.agv_tasknum + DateTime.Now.ToString(), nameof(F_GYSB_UpTask));
                                                            return WebResponseContent.Instance.OK();
                                                        });
                                                        // Leaves the loop over machines, so a pass makes at
                                                        // most one JJK request, and the buffer move below is
                                                        // not tried for this machine.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Second path: once the machine has started (Cgks "True"),
                                    // stock already in its buffer is moved to it without asking
                                    // MES.
                                    if (bool.Parse(Cgks) && DTAgv == null)
                                    {
                                        // stock is null if the buffer location has no stock
                                        // record; then nothing is moved.
                                        var stock = panRepository.Find(f => f.location_id == wlrFrom.id).OrderByDescending(o => o.created_time).FirstOrDefault();
                                        // The buffer must be in OStock state and its newest stock
                                        // record must have the material type the machine reports.
                                        // For example, if the machine reports material A and the
                                        // newest record holds B, no task is created.
                                        if (wlrFrom.location_state == DORDEBEX_Common.LocationStateEnum.OStock.ToString() && stock != null && stock.MaterialType == CpCode)
                                        {
                                            // Unlike the JJK request, this task starts in state
                                            // "Create", comes from route_began and carries the
                                            // stock's barcode.
                                            dt_agvtask agvtask = new dt_agvtask
                                            {
                                                agv_materbarcode = stock.BarCode,
                                                agv_barcode = "",
                                                agv_code = "负极1号AGV",
                                                agv_createtime = DateTime.Now,
                                                agv_fromaddress = routes.route_began,
                                                agv_grade = 1,
                                                agv_materielid = CpCode,
                                                agv_qty = 1,
                                                agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                agv_taskstate = "Create",
                                                agv_tasktype = "TaskType_Outbound",
                                                agv_toaddress = plc.PLCDescroption,
                                                agv_userid = "WCS",
                                                agv_worktype = 1
                                            };
                                            // The insert and the buffer update here are separate
                                            // saves and are not wrapped in
                                            // DbContextBeginTransaction.
                                            agvRepository.Add(agvtask, true);

                                            WriteLog.Info("F_GYSB_UpTask").Write("F_GYSB_UpTask接口调用开始" + agvtask.agv_tasknum + DateTime.Now.ToString(), nameof(F_GYSB_UpTask));
                                            // Setting the buffer to InTask makes it fail both the
                                            // Free check for JJK requests and the OStock check
                                            // above while this move is open.
                                            wlrFrom.location_state = LocationStateEnum.InTask.ToString();
                                            locRepository.Update(wlrFrom, true);
                                        }
                                    }
                                }
                            }
                        }
                    };
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the pass ends and the finally block releases the
                    // flag for the next run.
                    WriteLog.Info("F_GYSB_UpTask").Write("F_GYSB_UpTask" + ex.Message + DateTime.Now.ToString(), nameof(F_GYSB_UpTask));
                }
                finally { Interlocked.Exchange(ref _readFGYUPSignalso, 0); }
            }
        }

        /// <summary>
        /// Runs one polling pass over the listed buffer positions and creates tasks that carry
        /// finished stock from a buffer to the JJK location FJXL-JJK001.
        /// </summary>
        public static void F_InOut_Djjk()
        {
            // This is the same single-runner guard as in F_GYSB_UpTask but on its own flag, so the
            // two methods can run at the same time and meet only at the requestFJJK lock.
            if (Interlocked.Exchange(ref _readFINOUTSignalso, 1) == 0)
            {
                try
                {
                    VOLContext dBContext = new VOLContext();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dBContext);
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dBContext);
                    Ibase_routing_tableRepository beltRepository = new base_routing_tableRepository(dBContext);
                    Ibill_pda_groupdiskRepository bill_pda_groupdiskRepository_ = new bill_pda_groupdiskRepository(dBContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dBContext);
                    Ibill_group_stockRepository panRepository = new bill_group_stockRepository(dBContext);

                    // Buffers are checked in this order. The letters between "FJSL-" and "HCJ"
                    // choose which stage status the stock must carry below.
                    List<string> HCJList = new List<string>
                    {
                        "FJSL-FQHCJ001","FJSL-TBHCJ007","FJSL-TBHCJ008","FJSL-TBHCJ009","FJSL-TBHCJ010","FJSL-TBHCJ011","FJSL-TBHCJ012", "FJSL-TBHCJ001","FJSL-TBHCJ002","FJSL-TBHCJ003","FJSL-TBHCJ004","FJSL-TBHCJ005","FJSL-TBHCJ006","FJSL-FQHCJ002",
                        "FJSL-GYHCJ001","FJSL-GYHCJ002","FJSL-GYHCJ003",
                        "FJSL-QXHCJ001","FJSL-QXHCJ002"
                    };
                    PLCClient plc = null;
                    string toadd = "";
                    // This uses the same open-task filter as F_GYSB_UpTask but only writes a log
                    // line. The loop below runs either way and depends on the JJK location being
                    // Free instead.
                    if (agvRepository.FindFirst(f => f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("FJ") || (f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("FJ"))) != null)
                    {
                        WriteLog.Info("F_InOut_Djjk").Write("负极大极卷库有正在执行的任务" + DateTime.Now.ToString(), nameof(F_InOut_Djjk));
                    }

                    foreach (var hcj in HCJList)
                    {
                        // toadd and plc get the same values on every iteration: the JJK drop code
                        // and the AGV PLC client.
                        toadd = "FJXL-JJK001";
                        plc = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
                        if (plc != null)
                        {
                            // Status is the AGV PLC's signal for the JJK drop point; "2" skips
                            // this buffer, and any other value continues.
                            var Status = plc.ReadValue(ConveyorLineInfoDBName.Is_Idle.ToString(), toadd).ToString();
                            if (Status != "2")    //料框状态不为异常状态，继续判断
                            {
                                // huancunState is the buffer's own signal. It is reported through
                                // GetEquipmentInfo first, and every value except "1" lets the
                                // buffer be considered.
                                var huancunState = plc.ReadValue(ConveyorLineInfoDBName.Is_Idle.ToString(), hcj).ToString();
                                GetEquipmentInfo(toadd, hcj + "的货位状态是" + huancunState, "", "", Status);
                                if (huancunState != "1")  //缓存位是空闲状态
                                {
                                    // location is the buffer record and stock is its newest stock
                                    // row by created_time. loc is the JJK record that has both the
                                    // upper and lower JJK codes. A buffer with no stock row is
                                    // skipped.
                                    base_ware_location location = locRepository.FindFirst(v => v.upper_code == hcj);
                                    bill_group_stock stock = panRepository.Find(v => v.location_id == location.id).OrderByDescending(v => v.created_time).FirstOrDefault();
                                    base_ware_location loc = locRepository.FindFirst(f => f.upper_code == "FJSL-JJK001" && f.down_code == "FJXL-JJK001");
                                    if (stock != null)
                                    {
                                        // Stage checks: stock in a TB buffer needs TB_Status, FQ
                                        // needs QX_Status, QX needs GY_Status, and GY needs
                                        // TB_Status. A null or empty value skips the buffer. For
                                        // example, a row in FJSL-QXHCJ001 with an empty GY_Status
                                        // is not moved.
                                        if (hcj.Contains("TB") && hcj.Contains("FJ"))
                                        {
                                            if (string.IsNullOrEmpty(stock.TB_Status))
                                            {
                                                continue;
                                            }
                                        }
                                        if (hcj.Contains("FQ") && hcj.Contains("FJ"))
                                        {
                                            if (string.IsNullOrEmpty(stock.QX_Status))
                                            {
                                                continue;
                                            }
                                        }
                                        if (hcj.Contains("QX") && hcj.Contains("FJ"))
                                        {
                                            if (string.IsNullOrEmpty(stock.GY_Status))
                                            {
                                                continue;
                                            }
                                        }
                                        if (hcj.Contains("GY") && hcj.Contains("FJ") && string.IsNullOrEmpty(stock.TB_Status))
                                        {
                                            continue;
                                        }
                                        // Holding requestFJJK from this check to the claim keeps
                                        // F_GYSB_UpTask from taking the JJK location in between.
                                        lock (requestFJJK)
                                        {
                                            // The JJK location must be Free and the buffer must be
                                            // in OStock state before a task is made.
                                            if (loc.location_state == LocationStateEnum.Free.ToString())
                                            {
                                                if (location.location_state == LocationStateEnum.OStock.ToString())
                                                {

                                                    // Both the barcode and the material status must be
                                                    // present; the barcode becomes the task's material
                                                    // barcode.
                                                    if (stock.BarCode != null && stock.MaterialStatus != null)
                                                    {
                                                        WebResponseContent content = new WebResponseContent();
                                                        locRepository.DbContextBeginTransaction(() =>
                                                        {
                                                            // The MES pre-task call is made inside the
                                                            // transaction. A null reply returns an error result,
                                                            // so no task is added and no location changes state.
                                                            if (MESAPIInvoke.PreTask(MESStationType.PreProOutPreTask) == null)
                                                            {
                                                                return WebResponseContent.Instance.Error("负极大极卷库不通过入库申请");
                                                            }
                                                            //生成报工申请
                                                            dt_agvtask AGVtask = new dt_agvtask
                                                            {
                                                                agv_materbarcode = stock.BarCode,
                                                                agv_barcode = "",
                                                                agv_code = plc.PLCName,
                                                                agv_createtime = DateTime.Now,
                                                                agv_fromaddress = $"{hcj}",
                                                                agv_grade = 1,
                                                                agv_materielid = stock.MaterialType,
                                                                agv_qty = 1,
                                                                agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                                                agv_taskstate = "Create",
                                                                agv_tasktype = "TaskType_Outbound",
                                                                agv_toaddress = toadd,
                                                                agv_userid = "WCS",
                                                                agv_worktype = 1
                                                            };
                                                            // The task runs from this buffer to FJXL-JJK001
                                                            // under the AGV PLC's name and carries the stock's
                                                            // material type.
                                                            agvRepository.Add(AGVtask, true);
                                                            WriteLog.Info("F_InOut_Djjk").Write("F_InOut_Djjk" + AGVtask.agv_tasknum + stock.BarCode + DateTime.Now.ToString(), nameof(F_InOut_Djjk));
                                                            // Both ends are set to InTask alongside the insert,
                                                            // so the next pass finds the JJK location not Free
                                                            // and the buffer no longer in OStock state.
                                                            location.location_state = LocationStateEnum.InTask.ToString(); //添加状态
                                                            loc.location_state = LocationStateEnum.InTask.ToString(); //添加状态
                                                            locRepository.Update(loc, true);
                                                            locRepository.Update(location, true);
                                                            return WebResponseContent.Instance.OK();
                                                        });
                                                    }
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
                    // Only the message is logged; the finally block then releases the flag.
                    WriteLog.Info("F_InOut_Djjk").Write("F_InOut_Djjk" + ex.Message + DateTime.Now.ToString(), nameof(F_InOut_Djjk));
                }
                finally { Interlocked.Exchange(ref _readFINOUTSignalso, 0); }
            }
        }
    }
}
