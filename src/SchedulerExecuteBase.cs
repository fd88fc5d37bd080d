/*
 * Wraps the PLC steps of sending a task and handling its completion so an exception becomes an
 * Error result rather than propagating. The message goes to a log named after the PLC.
 * GetEquipmentInfo writes one labelled line of equipment signal, material and process data.
 */
using System;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.Utilities;

namespace TORVOBEX
{
    /// <summary>
    /// 调度执行基类
    /// </summary>
    public class SchedulerExecuteBase
    {
        /// <summary>
        /// 下发任务：执行并把失败转为 Error 结果
        /// </summary>
        public static WebResponseContent SendTask(string plcName, Func<WebResponseContent> action)
        {
            return Execute(plcName, "下发任务", action);
        }

        /// <summary>
        /// 任务完成处理：执行并把失败转为 Error 结果
        /// </summary>
        public static WebResponseContent TaskCompleted(string plcName, Func<WebResponseContent> action)
        {
            return Execute(plcName, "任务完成", action);
        }

        private static WebResponseContent Execute(string plcName, string step, Func<WebResponseContent> action)
        {
            try
            {
                // The action's own result, success or error, is passed back unchanged; only
                // exceptions are converted.
                return action();
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(plcName).Write($"{step}异常:{ex.Message}", plcName);
                // Only ex.Message reaches the log and the result, not the stack trace. Since
                // nothing is rethrown, callers must check the returned content to see a failure.
                return WebResponseContent.Instance.Error($"【{plcName}】{step}异常:{ex.Message}");
            }
        }

        /// <summary>
        /// 记录设备交互信息
        /// </summary>
        public static void GetEquipmentInfo(string equipment, string signal = "", string material = "", string process = "", string remark = "")
        {
            // Omitted arguments default to empty strings, so their labels still appear with
            // nothing after them.
            WriteLog.Info("设备信息").Write($"设备:{equipment} 信号:{signal} 物料:{material} 工艺:{process} 备注:{remark}", equipment);
        }
    }
}
