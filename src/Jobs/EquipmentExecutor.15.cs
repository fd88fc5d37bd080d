/*
 * Raises AGV transfer tasks that move stock from eight positive (ZJXL) and negative (FJXL) buffer
 * positions to storage rows. Z_ZZLJ_Task makes one pass guarded by an Interlocked busy flag. It
 * takes the newest OK or NG stock at a Free position, then picks the next Empty row after the last
 * one used, in D, B, C, A order, under a per-polarity lock. Inside one DbContextBeginTransaction
 * call it creates the task, marks the stock as in progress and locks both locations. The pass
 * stops after the first task it creates.
 */
using HslCommunication;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using TORVOBEX.EquipBaseInfo;
using TORVOBEX.WCSClient;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor: SchedulerExecuteBase
    {
        public static void Z_ZZLJ_Task()
        {
            // Exchange returns the previous value, so only the caller that flips the flag from 0
            // to 1 runs the pass. A call that overlaps a running pass sees 1 and returns at once
            // without waiting.
            if (Interlocked.Exchange(ref _readZLJSignalso, 1) == 0)
            {
                try
                {
                    // One context backs every repository below, so the stock update, task insert
                    // and location updates share the context used by locRepository's transaction.
                    VOLContext dbContext = new VOLContext();
                    WebResponseContent webResponse = new WebResponseContent();
                    Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dbContext);
                    // Supplies the numeric part of the KH- task number, generated inside the
                    // transaction.
                    dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);
                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dbContext);
                    Ibase_routing_tableRepository routRepository = new base_routing_tableRepository(dbContext);
                    Ibill_pda_groupdiskRepository pdagrouprep = new bill_pda_groupdiskRepository(dbContext);
                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dbContext);
                    Ibill_group_stockRepository groupRepository = new bill_group_stockRepository(dbContext);
                    Idt_agvtask_htyRepository htyRepository = new dt_agvtask_htyRepository(dbContext);

                    // Positions are scanned in this order, ZJXL before FJXL. The scan stops at the
                    // first position that yields a task, so earlier positions win when several are
                    // ready.
                    List<string> ZZLJS = new List<string>()
                {"ZJXL-ZZLJ001", "ZJXL-ZZLJ002" ,"ZJXL-ZZLJ003" ,"ZJXL-ZZLJ004", "FJXL-ZZLJ001", "FJXL-ZZLJ002", "FJXL-ZZLJ003", "FJXL-ZZLJ004" };
                    foreach (string ZZLJ in ZZLJS)
                    {
                        // Each name is matched against down_code, and the next line reads
                        // location.id, so every listed code needs a matching location.
                        base_ware_location location = locRepository.FindFirst(v => v.down_code == ZZLJ);
                            //通过是否有库存来判断该缓存机是否有电芯
                            List<bill_group_stock> KCS = groupRepository.Find(v => v.location_id == location.id);

                        // No stock at the position means nothing to move.
                        if (KCS.Count() <= 0)
                        { continue; }
                        bill_group_stock Stock = new bill_group_stock();
                        // Only the newest record counts; older records at the same location are
                        // ignored.
                        Stock = KCS.OrderByDescending(o => o.created_time).First();
                        // Only OK or NG stock qualifies. Once a task is raised, "doing" is
                        // appended to the status (OK becomes OKdoing), so this check skips that
                        // stock on later passes.
                        if (Stock == null || (Stock.FQ_Status != "OK" && Stock.FQ_Status!= "NG"))
                        { continue; }
                        // address stays empty unless a row is found. isok marks that the row scan
                        // has passed the last-used row.
                        string address = "";
                        bool isok = false;
                        base_ware_location KClocation = new base_ware_location();
                        // Only a Free source position gets a task. The transaction sets it to
                        // Locking, which keeps it out of later passes.
                        if (location.location_state == LocationStateEnum.Free.ToString())
                        {
                            if (ZZLJ.Contains("ZJXL"))
                            {
                                // The lock stops two threads in this process from reading the same
                                // last row and choosing the same target.
                                lock (requestZX)
                                {
                                   
                                    string l="";
                                    // Live tasks bound for a ZX row. The third character of the
                                    // destination is the row letter, e.g. B from ZXB0101.
                                    List<dt_agvtask> str = agvRepository.Find(f => f.agv_toaddress.Contains("ZX"));
                                if(str.Count()==0)
                                {
                                    // When no live task targets a ZX row, the newest finished or
                                    // manually completed task from history supplies the last row;
                                    // with none yet, "A" does, so the rotation starts at D.
                                    l = htyRepository.Find(f => f.agv_toaddress.Contains("ZX") && (f.agv_taskstate=="Finished"||f.agv_taskstate=="ManualCompletion")).OrderByDescending(o => o.agv_createtime).FirstOrDefault()?.agv_toaddress.Substring(2, 1) ?? "A";
                                }
                                else
                                {
                                        // The newest live task's row is taken as the last one
                                        // handed out.
                                        l = str.OrderByDescending(o => o.agv_createtime).First().agv_toaddress.Substring(2, 1);
                                    }
                                    // Rows are visited cyclically in this order, starting just
                                    // after row l.
                                    List<string> nums = new List<string>() { "ZXD0101", "ZXB0101",  "ZXC0101","ZXA0101" };//用排顺序来分配
                                    int QJ=0;
                                    for(int i = 0; i < nums.Count(); i++)
                                    {
                                        // QJ becomes 1 if any of the four rows is Empty. Every row
                                        // is checked rather than stopping at the first match.
                                        if (locRepository.FindFirst(f => f.upper_code == nums[i]).location_state == LocationStateEnum.Empty.ToString())
                                        {
                                            {
                                                QJ = 1;
                                            } 
                                            
                                        }
                                    }
                                    // With no Empty row, the wrapping search below would never
                                    // find one and never end, so this position is skipped.
                                    if (QJ == 0)
                                    {
                                        continue;
                                    }
                                    // The loop first walks to the entry holding l and sets isok,
                                    // then tests each following row; reaching A sets i to 0, so
                                    // the next step reads D again. Example: l is C and only D is
                                    // Empty. At i=3 it finds C, at i=4 A is not Empty and wraps,
                                    // and at i=1 D is Empty, so ZXD0101 is chosen. If l matches no
                                    // entry, the loop ends with no address.
                                    for (int i = 1; i < 5; i++)
                                    {
                                        if (isok)
                                        {
                                            KClocation = locRepository.FindFirst(v => v.upper_code == nums[i - 1]);
                                            if (KClocation.location_state == LocationStateEnum.Empty.ToString())
                                            {
                                                address = KClocation.upper_code;
                                                isok = false;
                                                break;
                                            }
                                            if (nums[i - 1].Contains("A"))
                                            {
                                                i = 0;
                                            }
                                        }
                                        else if (nums[i - 1].Contains(l))
                                        {
                                            isok = true;
                                            // A is the last entry, so the scan wraps to D before
                                            // testing any row.
                                            if (l == "A")
                                            {
                                                i = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            // Same row choice for FX rows, under its own lock so positive and
                            // negative choices do not block each other.
                            if (ZZLJ.Contains("FJXL"))
                            {
                                lock (requestFX)
                                {
                                string l="";
                                List<dt_agvtask> str = agvRepository.Find(f => f.agv_toaddress.Contains("FX"));

                                 if(str.Count()==0)
                                {
                                    l = htyRepository.Find(f => f.agv_toaddress.Contains("FX") && (f.agv_taskstate == "Finished" || f.agv_taskstate == "ManualCompletion")).OrderByDescending(o => o.agv_createtime).FirstOrDefault()?.agv_toaddress.Substring(2, 1) ?? "A";
                                }
                                else
                                {
                                        l = str.OrderByDescending(o => o.agv_createtime).First().agv_toaddress.Substring(2, 1);
                                    }
                                    List<string> nums = new List<string>() { "FXD0101", "FXB0101",  "FXC0101", "FXA0101" };
                                    int QJ=0;
                                    for(int i = 0; i < nums.Count(); i++)
                                    {
                                        if (locRepository.FindFirst(f => f.upper_code == nums[i]).location_state == LocationStateEnum.Empty.ToString())
                                        {
                                            {
                                                QJ = 1;
                                            } 
                                            
                                        }
                                    }
                                    if (QJ == 0)
                                    {
                                        continue;
                                    }
                                    for (int i = 1; i < 5; i++)
                                    {
                                        if (isok)
                                        {
                                            KClocation = locRepository.FindFirst(v => v.upper_code == nums[i - 1]);
                                            if (KClocation.location_state == LocationStateEnum.Empty.ToString())
                                            {
                                                address = KClocation.upper_code;
                                                isok = false;
                                                break;
                                            }
                                            if (nums[i - 1].Contains("A"))
                                            {
                                                i = 0;
                                            }
                                        }
                                        else if (nums[i - 1].Contains(l))
                                        {
                                            isok = true;
                                            if (l == "A")
                                            {
                                                i = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            // A task is raised only when a row was chosen.
                            if (!string.IsNullOrEmpty(address))
                            {

                                // The stock status, the new task and both location states are all
                                // written inside this one delegate.
                                locRepository.DbContextBeginTransaction(() =>
                                {

                                    // The task moves the stock's barcode and material from this
                                    // position to the chosen row. agv_barcode is left empty, and
                                    // grade, quantity and work type are fixed at 1.
                                    dt_agvtask agv_Task = new dt_agvtask()
                                    {
                                        agv_materbarcode = Stock.BarCode,
                                        agv_barcode = "",
                                        agv_createtime = DateTime.Now,
                                        agv_fromaddress = ZZLJ,
                                        agv_grade = 1,
                                        agv_materielid = Stock.MaterialType,
                                        agv_qty = 1,
                                        agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
                                        agv_taskstate = Enum.GetName(typeof(TaskStateEnum), TaskStateEnum.Create),
                                        agv_tasktype = "TaskType_Outbound",
                                        agv_toaddress = address,
                                        agv_userid = "WCS",
                                        agv_worktype = 1,

                                    };
                                    // The AGV is chosen by the polarity in the position name.
                                    if (ZZLJ.Contains("ZJXL"))
                                    {
                                        agv_Task.agv_code = "正极1号AGV";
                                    }
                                    else
                                    {
                                        agv_Task.agv_code = "负极1号AGV";
                                    }
                                    Stock.FQ_Status = Stock.FQ_Status + "doing";
                                    groupRepository.Update(Stock, true);
                                    agvRepository.Add(agv_Task, true);
                                    WriteLog.Info("Z_ZZLJ_Task").Write("Z_ZZLJ_Task" + agv_Task.agv_tasknum + Stock.BarCode + DateTime.Now.ToString(), "Z_ZZLJ_Task");


                                    // Locking the source keeps the Free check from matching it
                                    // again. Locking the row keeps the Empty checks from choosing
                                    // it for another task.
                                    location.location_state = LocationStateEnum.Locking.ToString();
                                    locRepository.Update(location, true);
                                    KClocation.location_state = LocationStateEnum.Locking.ToString();
                                    locRepository.Update(KClocation, true);

                                    

                                    return WebResponseContent.Instance.OK();
                                });
                                // At most one task per pass: the foreach ends after the first
                                // dispatch.
                                break;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged, then rethrown as a new Exception that carries only
                    // the message.
                    WriteLog.Info("Z_ZZLJ_Task").Write("Z_ZZLJ_Task" + ex.Message + DateTime.Now.ToString(), "Z_ZZLJ_Task");
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on every exit, including the exception path, so a later call can start
                    // a new pass.
                    Interlocked.Exchange(ref _readZLJSignalso, 0);

                }
            }

        }


        private static int _readFJCBJSignalso = 0;
        private static int _readFFQDOWNSignalso = 0;
        private static int _readFFQUPSignalso = 0;
        private static int _readFGYDOWNSignalso = 0;
        private static int _readFGYUPSignalso = 0;
        private static int _readFINOUTSignalso = 0;
        public static object requestFJJK = new object();

        private static int _readFQXDOWNSignalso = 0;
        private static int _readFQXUPSignalso = 0;
        private static int _readFTBDOWNSignalso = 0;
        private static int _readFTBUPSignalso = 0;
        private static int _readGMHKUPSignalso = 0;
        private static int _readJROutBindSignalso = 0;
        private static int _readJRSignalso = 0;
        private static int _readTBUPSignalso = 0;
        private static int _readZFINOUTSignalso = 0;
        public static object requestJJK = new object();

        private static int _readKPHLSignalso = 0;
        private static int _readWLXSignalso = 0;
        private static int _readXJJKSignalso = 0;

        private static int _readCBJSignalso = 0;
        private static int _readZFQDownSignalso = 0;
        private static int _readZFQUPSignalso = 0;
        private static int _readZGYDownSignalso = 0;
        private static int _readZGYUPSignalso = 0;
        private static int _readZHKUPSignalso = 0;
        private static int _readZQXDownSignalso = 0;
        private static int _readZQXUPSignalso = 0;
        private static int _readSignalso = 0;
        private static int _readZTBUPSignalso = 0;
        private static int _readZTSJSignalso = 0;
        /// <summary>
        /// Busy flag for Z_ZZLJ_Task: 1 while a pass runs, 0 otherwise, and changed only through
        /// Interlocked.Exchange.
        /// </summary>
        private static int _readZLJSignalso = 0;

        /// <summary>
        /// Lock objects that serialise the FX and ZX row choices. They are public and static, so
        /// every caller in the process shares each one.
        /// </summary>
        public static object requestFX = new object();
        public static object requestZX = new object();


    }

}
