/*
 * Dispatches forklift AGV tasks from the database to a PLC-driven vehicle through a handshake on
 * the PLC signals IsRequest, IsTestRequest, IsTaskComplete and, in SendAGVTask1, IsStop. Both
 * methods read these signals, pick a task for this PLC's agv_code, write it with
 * AGVBaseInfo.TaskWrite, read TaskTarget back to confirm the number, then raise IsRequest and move
 * the task through NoStart, WaitLoading, Execute or WaitForAgvHandle. When the PLC and the
 * database disagree, a static flag and PLC name put the next call for that PLC into a recovery
 * loop that pulses IsTaskComplete until all three signals read 0. SendAGVTask spreads the exchange
 * over several calls using the WaitLoading state, while SendAGVTask1 runs write, request and
 * confirmation in one call with blocking sleeps and logs the message of any step that throws.
 */
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Services;
using TORVOBEX.EquipBaseInfo;
using TORVOBEX.WCSClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TORVOBEX.SchedulerExecute.AGV
{
    /// <summary>
    /// AGV作业调度执行
    /// </summary>
    public partial class AGVSchedulerExecute
    {
        // SendAGVTask 与 SendAGVTask1 的待确认标记及其 PLC 名称，单次执行标记
        private static bool isTrue;
        /// <summary>
        /// Each method has one flag and one name, not one per PLC, so only one PLC per method can
        /// be in recovery at a time; a later mismatch on another PLC overwrites the name.
        /// </summary>
        private static string name = "";
        private static bool isTrue1;
        private static string name1 = "";
        /// <summary>
        /// Set to 0 at the end of every SendAGVTask1 call, including calls that throw.
        /// </summary>
        private static int _readSendAGVTaskSignalso = 0;

        /// <summary>
        /// Runs one step of the handshake per call, with the task state in the database carrying
        /// progress between calls: NoStart becomes WaitLoading when the number is confirmed and
        /// IsRequest is raised, then Execute once the PLC reports IsTestRequest 1, or
        /// WaitForAgvHandle on 11.
        /// </summary>
        public static void SendAGVTask(PLCClient plcClient)
        {
            try
            {
                if (plcClient == null)
                {
                    return;
                }
                // A new context and repositories are built on every call, so no tracked entities
                // carry over between calls.
                VOLContext context = new VOLContext();
                Idt_agvtaskRepository _idt_agvRepository = new dt_agvtaskRepository(context);
                Idt_task_numberRepository _idt_task_numberRepository = new dt_task_numberRepository(context);
                dt_task_numberService _dt_task_numberService = new dt_task_numberService(_idt_task_numberRepository);

                #region 测试  

                // Runs on every call and renames at most one task per call. Any task whose number
                // has three characters or fewer, for example "12", becomes "KH-" followed by the
                // next number from the task number service.
                dt_agvtask shortNumberTask = _idt_agvRepository.FindFirst(s => s.agv_tasknum.Length <= 3);
                if (shortNumberTask != null)
                {
                    shortNumberTask.agv_tasknum = $"KH-{_dt_task_numberService.GetTaskNumber(_idt_task_numberRepository, 1)}";
                    _idt_agvRepository.Update(shortNumberTask, true);
                }
                #endregion

                // All three signals are read once here; later branches use these snapshots, not
                // fresh reads.
                int isTestRequest = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTestRequest.ToString()));//设备是否可以接收新任务,0可以，1不可以
                int isRequest = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsRequest.ToString()));//请求
                int isTaskComplete = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTaskComplete.ToString()));//确认完成

                #region 解决PLC可能会断线或者数据重置的情况,查看是否有AGV任务，如有任务继续重头给PLC写一遍任务
                // Recovery applies only when the flag was set for this same PLC. While any of the
                // three signals is nonzero, the call pulses IsTaskComplete and returns without
                // dispatching.
                if (isTrue && name == plcClient.PLCName)
                {
                    if (isRequest != 0 || isTaskComplete != 0 || isTestRequest != 0)//PLC确认信号置1，直到任务完成
                    {
                        // Writing 1, waiting 2 s and reading back checks that the PLC holds the
                        // value. Only if it still reads 1 are IsTaskComplete and IsRequest both
                        // cleared, followed by another 2 s wait. The call returns either way.
                        plcClient.WriteValue(TaskDBName.IsTaskComplete.ToString(), 1);//确认完成
                        Task.Delay(2000).Wait();
                        isTaskComplete = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTaskComplete.ToString()));//确认完成
                        if (isTaskComplete == 1)
                        {
                            plcClient.WriteValue(TaskDBName.IsTaskComplete.ToString(), 0);//确认完成
                            plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求置0
                            Task.Delay(2000).Wait();
                        }
                        return;
                    }
                    else
                    {
                        // Once all three signals read 0 the recovery ends, and dispatch continues
                        // in this same call.
                        isTrue = false;
                        name = "";
                    }
                }
                #endregion

                #region 带货任务
                // An idle PLC first gets its WaitLoading task again. Only when it has none is a
                // NoStart task taken, so a task that is already in flight blocks new ones. Among
                // candidates, the highest agv_grade is picked.
                if (isTestRequest == 0 && isRequest == 0)//没有任务
                {
                    dt_agvtask dt_agvtask = _idt_agvRepository.Find(r => r.agv_taskstate == AGVTaskStateEnum.WaitLoading.ToString() && r.agv_code == plcClient.PLCName && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();//取未完成的任务
                    if (dt_agvtask != null)
                    {
                        AGVBaseInfo.TaskWrite(plcClient, dt_agvtask, AGVJobEnum.Run);
                        // A task already in WaitLoading is rewritten without changing its state.
                        // The request is raised only when the PLC's task number reads back equal
                        // to the database number, past a leading backspace. On a mismatch nothing
                        // is raised, and the same task is tried again on the next pass.
                        if (plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString().TrimStart('\u0008') == dt_agvtask.agv_tasknum)
                        {
                            plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 1);//请求
                            WriteLog.Info("SendAGVTask").Write($"SendAGVTask{dt_agvtask.agv_tasknum}{DateTime.Now.ToString()}", "SendAGVTask");
                        }
                        return;
                    }


                    // Reached only when no WaitLoading task exists for this PLC.
                    dt_agvtask = _idt_agvRepository.Find(r => r.agv_taskstate == AGVTaskStateEnum.NoStart.ToString() && r.agv_code == plcClient.PLCName && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();//取未开始的任务
                    if (dt_agvtask != null)
                    {
                        string error = AGVBaseInfo.TaskWrite(plcClient, dt_agvtask, AGVJobEnum.Run);
                        if (string.IsNullOrEmpty(error))
                        {
                            // If the string contains a backspace anywhere, its first character is
                            // dropped before the comparison.
                            string taskId = plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString();
                            if (taskId.Contains("\u0008"))
                            {
                                taskId = taskId.Remove(0, 1);
                            }
                            // The state is saved before IsRequest is raised. On a mismatch nothing
                            // is saved, the task stays NoStart, and the same task is written again
                            // on the next call.
                            if (taskId == dt_agvtask.agv_tasknum)
                            {
                                dt_agvtask.agv_taskstate = AGVTaskStateEnum.WaitLoading.ToString();
                                dt_agvtask.agv_realesstime = DateTime.Now;
                                _idt_agvRepository.Update(dt_agvtask, true);
                                plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 1);//请求
                                WriteLog.Info("SendAGVTask").Write($"SendAGVTask{dt_agvtask.agv_tasknum}{DateTime.Now.ToString()}", "SendAGVTask");
                            }
                        }
                        else
                        {
                            // A write error is thrown and ends in the catch below, which discards
                            // it, so the task stays NoStart.
                            throw new Exception(error);
                        }
                    }
                }

                // The PLC can take a task and WCS has already raised the request, so the
                // WaitLoading task whose number the PLC shows is written again. This lookup does
                // not filter by agv_code.
                if (isTestRequest == 0 && isRequest == 1)//设备可接收任务,并且WCS有任务已写入，此时发送写入任务
                {
                    string taskId = plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString();
                    if (taskId.Contains("\u0008"))
                    {
                        taskId = taskId.Remove(0, 1);
                    }
                    if (taskId != null)
                    {
                        dt_agvtask dt_agvtask = _idt_agvRepository.Find(r => r.agv_tasknum == taskId && r.agv_taskstate == AGVTaskStateEnum.WaitLoading.ToString() && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();
                        if (dt_agvtask != null)
                        {
                            AGVBaseInfo.TaskWrite(plcClient, dt_agvtask, AGVJobEnum.Run);
                        }
                    }
                    else
                    {
                        dt_agvtask dt_agvtask = _idt_agvRepository.Find(r => r.agv_taskstate == AGVTaskStateEnum.WaitLoading.ToString() && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();//取未完成的任务
                        if (dt_agvtask != null)
                        {
                            AGVBaseInfo.TaskWrite(plcClient, dt_agvtask, AGVJobEnum.Run);
                        }
                    }
                }

                // The PLC has accepted the task. Its number is matched against WaitLoading tasks
                // of any agv_code; on a match the task becomes Execute and the request is cleared.
                if (1 == isRequest && isTestRequest == 1)//PLC正常接收到任务，WCS修改任务状态WCS_RUN
                {
                    string taskId = plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString();
                    if (taskId.Contains("\u0008"))
                    {
                        taskId = taskId.Remove(0, 1);
                    }
                    if (taskId != null)
                    {
                        var query = _idt_agvRepository.Find(r => r.agv_tasknum == taskId && r.agv_taskstate == AGVTaskStateEnum.WaitLoading.ToString() && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).FirstOrDefault();
                        if (query != null)//PLC任务despt与WCS相同
                        {
                            query.agv_taskstate = AGVTaskStateEnum.Execute.ToString();
                            _idt_agvRepository.Update(query, true);
                            plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求,PLC看到0消去显示任务号
                        }
                        else//PLC任务despt与WCS不相同
                        {
                            // No WaitLoading task has the PLC's number, so the next call for this
                            // PLC starts the recovery loop at the top of the method.
                            isTrue = true;
                            name = plcClient.PLCName;
                        }
                    }
                }
                else if (11 == isTestRequest && isRequest == 1)//PLC异常
                {
                    // A value of 11 marks a PLC fault. The matching task is parked as
                    // WaitForAgvHandle, and the request is cleared even when no task matches.
                    string taskId = plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString();
                    if (taskId.Contains("\u0008"))
                    {
                        taskId = taskId.Remove(0, 1);
                    }
                    dt_agvtask dt_agvtask = _idt_agvRepository.Find(r => r.agv_tasknum == taskId && r.agv_taskstate == AGVTaskStateEnum.WaitLoading.ToString() && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();
                    if (dt_agvtask != null)
                    {
                        dt_agvtask.agv_taskstate = AGVTaskStateEnum.WaitForAgvHandle.ToString();
                        _idt_agvRepository.Update(dt_agvtask, true);
                    }
                    plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求,PLC看到0消去显示任务号
                }
                #endregion
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Unlike SendAGVTask it takes only NoStart tasks and finishes the write, request and
        /// confirmation in one call, blocking for roughly 4 s or more on the success path. Each
        /// failed step sets the recovery flag for this PLC and throws, and the catch logs the
        /// message. A null plcClient also ends in the catch.
        /// </summary>
        public static void SendAGVTask1(PLCClient plcClient)
        {
            try
            {
                VOLContext context = new VOLContext();
                Idt_agvtaskRepository _idt_agvRepository = new dt_agvtaskRepository(context);
                int isTestRequest = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTestRequest.ToString()));//设备是否可以接收新任务,0可以，1不可以
                int isRequest = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsRequest.ToString()));//请求
                int isTaskComplete = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTaskComplete.ToString()));//确认完成
                // The stop signal is handled before dispatch so that a stop clears any pending
                // request first.
                int isStop = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsStop.ToString()));//取消任务信号
                #region 解决PLC可能会断线或者数据重置的情况,查看是否有AGV任务，如有任务继续重头给PLC写一遍任务
                if (isTrue1 && name1 == plcClient.PLCName)
                {
                    if (isRequest != 0 || isTaskComplete != 0 || isTestRequest != 0)//PLC确认信号置1，直到任务完成
                    {
                        plcClient.WriteValue(TaskDBName.IsTaskComplete.ToString(), 1);//确认完成
                        Task.Delay(2000).Wait();
                        isTaskComplete = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTaskComplete.ToString()));//确认完成
                        if (isTaskComplete == 1)
                        {
                            plcClient.WriteValue(TaskDBName.IsTaskComplete.ToString(), 0);//确认完成
                            plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求置0
                            Task.Delay(2000).Wait();
                        }
                        return;
                    }
                    else
                    {
                        isTrue1 = false;
                        name1 = "";
                    }
                }
                #endregion
                //地图追尾等停车，并行中会请0,这里将地图启停信号点2响应放在任务最上面

                if (isStop == 1)
                {
                    //请0,将请求信号置为0
                    plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);

                    #region 置0后判断PLC是否已经清除请求信号,因有时候plc消除请求需要1-2秒，可能需要多判断几次
                    // Up to five reads, 300 ms apart and rewriting 0 each time the PLC still shows
                    // the request, give the PLC about 1.5 s to clear it. The local isRequest keeps
                    // its earlier value, so if it was 1 the dispatch below is skipped for this
                    // call.
                    for (int i = 0; i < 5; i++)
                    {
                        System.Threading.Thread.Sleep(300);
                        var dd = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsRequest.ToString()));
                        if (dd == 0)
                            break;

                        plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);
                    }
                    #endregion            
                }

                // Only NoStart tasks are taken here; tasks left in WaitLoading or any other state
                // are not picked up again by this method.
                if (isRequest == 0 && isTestRequest == 0)//没有任务
                {
                    dt_agvtask dt_agvtask = _idt_agvRepository.Find(r => r.agv_taskstate == AGVTaskStateEnum.NoStart.ToString() && r.agv_code == plcClient.PLCName && r.agv_tasktype.Contains(AGVTaskTypeEnum.AGVFORK.ToString())).OrderBy(r => r.agv_createtime).OrderByDescending(r => r.agv_grade).FirstOrDefault();//取未开始的任务
                    if (dt_agvtask != null)
                    {

                        // The error is checked only after the read-back, so a write that leaves a
                        // different number in the PLC throws the mismatch message and not this
                        // error.
                        string error = AGVBaseInfo.TaskWrite(plcClient, dt_agvtask, AGVJobEnum.Run);

                        #region 将任务号写入PLC后再次判断PLC中任务号确保一致后才能请发送任务

                        // Wait 1 s before reading back the task number (past a leading backspace).
                        // A mismatch sets recovery mode and throws before any request is raised.
                        // The exception is logged by the catch below.
                        System.Threading.Thread.Sleep(1000);
                        var query = plcClient.ReadValue(TaskDBName.TaskTarget.ToString()).ToString().TrimStart('\u0008');
                        if (query != dt_agvtask.agv_tasknum)
                        {
                            //重新写入
                            isTrue1 = true;
                            name1 = plcClient.PLCName;
                            WriteLog.Info("SendAGVTask").Write($"给AGV写入任务失败,{dt_agvtask.agv_tasknum}{DateTime.Now.ToString()}", "SendAGVTask");
                            throw new Exception($"给AGV写入任务失败,任务号{dt_agvtask.agv_tasknum}");
                        }
                        #endregion
                        // A null or empty result means TaskWrite succeeded; otherwise recovery is
                        // set and the error text is added to the exception.
                        if (string.IsNullOrEmpty(error))
                        {
                            plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 1);//请求
                            System.Threading.Thread.Sleep(1000);
                            // After 1 s the PLC should answer with 1 (accepted) or 11 (fault). Any
                            // other value, including 0 from a PLC that has not answered yet, sets
                            // recovery and throws.
                            int res = Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTestRequest.ToString()));
                            if (res == 1)//PLC正常接收到任务，WCS修改任务状态为已执行WCS_RUN
                            {
                                plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求,PLC看到0消去显示任务号
                                System.Threading.Thread.Sleep(2000);//请0,等待2秒，读取PLC中的请求信号是否正确为0;如果不为0说明没有正确收到任务数据则不做处理，等着PLC主动请求读取任务数据; 时间低于2秒可能读取的不稳定
                                // 1 and 11 take the same handshake. The task becomes Execute (on 11
                                // WaitForAgvHandle) only if IsTestRequest falls back to 0 within 2 s
                                // of clearing the request. Otherwise recovery mode is set and the
                                // state is left unchanged.
                                if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTestRequest.ToString())) == 0)
                                {
                                    dt_agvtask.agv_taskstate = AGVTaskStateEnum.Execute.ToString();
                                    dt_agvtask.agv_realesstime = DateTime.Now;
                                    _idt_agvRepository.Update(dt_agvtask, true);
                                }
                                else
                                {
                                    //重新写入
                                    isTrue1 = true;
                                    name1 = plcClient.PLCName;
                                    throw new Exception($"给AGV写入任务确认0失败,任务号{dt_agvtask.agv_tasknum}");
                                }
                            }
                            else if (res == 11)//PLC异常
                            {
                                // Same clear-and-confirm as the accepted case, but a PLC fault
                                // parks the task as WaitForAgvHandle and not Execute.
                                plcClient.WriteValue(TaskDBName.IsRequest.ToString(), 0);//请求,PLC看到0消去显示任务号
                                System.Threading.Thread.Sleep(2000);//请0,等待2秒，读取PLC中的请求信号是否正确为0;如果不为0说明没有正确收到任务数据则不做处理，等着PLC主动请求读取任务数据; 时间低于2秒可能读取的不稳定
                                if (Convert.ToInt32(plcClient.ReadValue(TaskDBName.IsTestRequest.ToString())) == 0)
                                {
                                    dt_agvtask.agv_taskstate = AGVTaskStateEnum.WaitForAgvHandle.ToString();
                                    dt_agvtask.agv_realesstime = DateTime.Now;
                                    _idt_agvRepository.Update(dt_agvtask, true);
                                }
                                else
                                {
                                    //重新写入
                                    isTrue1 = true;
                                    name1 = plcClient.PLCName;
                                    throw new Exception($"给AGV写入任务异常确认0失败,任务号{dt_agvtask.agv_tasknum}");
                                }
                            }
                            else
                            {
                                //重新写入
                                isTrue1 = true;
                                name1 = plcClient.PLCName;
                                throw new Exception($"给AGV写入任务确认1失败,任务号{dt_agvtask.agv_tasknum}");
                            }
                        }
                        else
                        {
                            //重新写入
                            isTrue1 = true;
                            name1 = plcClient.PLCName;
                            throw new Exception($"给AGV写入任务失败,任务号{dt_agvtask.agv_tasknum}" + error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception thrown above ends here and is only logged. A recovery flag set
                // before the throw stays set for the next call.
                WriteLog.Info("SendAGVTask").Write($"{e.Message}", "SendAGVTask");
            }
            finally
            {
                // Runs after both success and failure, so the counter never stays nonzero after
                // this method returns.
                System.Threading.Interlocked.Exchange(ref _readSendAGVTaskSignalso, 0);
            }
        }

    }
}
